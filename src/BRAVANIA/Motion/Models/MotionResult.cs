using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models;

/// <summary>
/// 一次运动操作的结果：平台错误码、厂商原始错误码与说明。
/// </summary>
public sealed record MotionResult(MotionErrorCode Code, int RawCode, string? Message);
