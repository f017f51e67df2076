/*
 * Card capability for interpolated line and arc moves in a chosen coordinate system.
 */
using BRAVANIA.Motion.Requests;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 支持直线与圆弧插补的运动控制卡。
/// </summary>
public interface IInterpolationMotionCard
{
    int LineMove(int coordinateSystem, LineMoveRequest request);
    int ArcMove(int coordinateSystem, ArcMoveRequest request);
}
