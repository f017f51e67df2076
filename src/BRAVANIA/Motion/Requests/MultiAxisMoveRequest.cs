/*
 * Request for the multi-axis point moves; Axes and TargetPositions pair up by index and start
 * empty.
 */
namespace BRAVANIA.Motion.Requests;

/// <summary>
/// 多轴点位运动请求：各轴的目标位置或距离（mm）。
/// </summary>
public class MultiAxisMoveRequest
{
    public IReadOnlyList<int> Axes { get; init; } = Array.Empty<int>();
    public IReadOnlyList<double> TargetPositions { get; init; } = Array.Empty<double>();
    public VelocityProfile Velocity { get; init; } = new();
}
