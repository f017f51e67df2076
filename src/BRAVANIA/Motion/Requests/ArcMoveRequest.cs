/*
 * Request for IInterpolationMotionCard.ArcMove on two axes; its properties are init-only, and
 * Velocity defaults to a profile whose MaxVelocity is 0.
 */
namespace BRAVANIA.Motion.Requests;

/// <summary>
/// 圆弧插补请求：两轴的终点与圆心（mm）及方向。
/// </summary>
public class ArcMoveRequest
{
    public int AxisX { get; init; }
    public int AxisY { get; init; }
    public double EndX { get; init; }
    public double EndY { get; init; }
    public double CenterX { get; init; }
    public double CenterY { get; init; }
    public bool Clockwise { get; init; }
    public VelocityProfile Velocity { get; init; } = new();
}
