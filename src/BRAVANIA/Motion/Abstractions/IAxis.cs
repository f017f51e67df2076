/*
 * Read-only view of one axis's runtime state; AxisState implements it and IMotionCard.Axes lists
 * such views.
 */
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 轴的只读状态。
/// </summary>
public interface IAxis
{
    int Index { get; }
    string Name { get; }
    double PositionMm { get; }
    double SpeedMmPerSec { get; }
    bool IsServoOn { get; }
    MotionStatus Status { get; }
    bool IsMoving { get; }
}
