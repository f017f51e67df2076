using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 厂商原始错误码到平台错误码的映射。
/// </summary>
public interface IMotionErrorMapper
{
    /// <summary>
    /// 获取厂商名称。
    /// </summary>
    string Vendor { get; }

    /// <summary>
    /// 将厂商原始错误码映射为平台错误码。
    /// </summary>
    MotionErrorCode Map(int rawCode);

    /// <summary>
    /// 将厂商原始错误码转换为一次运动操作结果。
    /// </summary>
    MotionResult ToResult(int rawCode, string? message = null);
}
