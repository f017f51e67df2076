/*
 * Turns a vendor's raw axis status word into MotionStatus flags.
 */
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 将厂商原始轴状态转换为平台轴状态。
/// </summary>
public interface IAxisStatusNormalizer
{
    MotionStatus NormalizeAxisStatus(int axisNo, int rawStatus);
}
