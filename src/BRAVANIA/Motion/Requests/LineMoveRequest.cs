/*
 * Request for IInterpolationMotionCard.LineMove; Axes and TargetPositions pair up by index and
 * start as empty arrays.
 */
namespace BRAVANIA.Motion.Requests;

/// <summary>
/// 直线插补请求：各轴的目标位置（mm）。
/// </summary>
public class LineMoveRequest
{
    public IReadOnlyList<int> Axes { get; init; } = Array.Empty<int>();
    public IReadOnlyList<double> TargetPositions { get; init; } = Array.Empty<double>();
    public VelocityProfile Velocity { get; init; } = new();
}
