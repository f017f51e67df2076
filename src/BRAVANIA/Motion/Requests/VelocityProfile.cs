/*
 * Speed settings shared by the request types; MaxVelocity defaults to 0.
 */
namespace BRAVANIA.Motion.Requests;

/// <summary>
/// 插补与多轴运动的速度参数（mm/s、mm/s²）；加减速为空时由板卡取默认值。
/// </summary>
public class VelocityProfile
{
    public double MaxVelocity { get; init; }
    public double? Acceleration { get; init; }
    public double? Deceleration { get; init; }
}
