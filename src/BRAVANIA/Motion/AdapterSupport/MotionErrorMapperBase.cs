using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.AdapterSupport;

/// <summary>
/// <see cref="IMotionErrorMapper"/> 接口的基础实现。
/// 只负责把厂商原始错误码转换为 <see cref="MotionErrorCode"/> 和 <see cref="MotionResult"/>。
/// </summary>
internal class MotionErrorMapperBase : IMotionErrorMapper
{
    /// <summary>
    /// 获取厂商名称。
    /// </summary>
    public virtual string Vendor => "Default";
    /// <summary>
    /// 将厂商原始错误码映射为平台错误码。
    /// </summary>
    public virtual MotionErrorCode Map(int rawCode) => rawCode == 0 ? MotionErrorCode.Success : MotionErrorCode.UnknownError;
    /// <summary>
    /// 将厂商原始错误码转换为一次运动操作结果。
    /// </summary>
    public MotionResult ToResult(int rawCode, string? message = null) => new(Map(rawCode), rawCode, message);
}
