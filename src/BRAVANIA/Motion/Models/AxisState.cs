/*
 * Mutable runtime state behind the read-only IAxis view, with the axis's settings attached; Param
 * starts as a new AxisParam rather than null.
 */
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models;

/// <summary>
/// 轴的运行时状态。
/// </summary>
public class AxisState : IAxis
{
    public int Index { get; set; }
    public string Name { get; set; } = string.Empty;
    public AxisParam Param { get; set; } = new();
    public double PositionMm { get; set; }
    public double SpeedMmPerSec { get; set; }
    public bool IsServoOn { get; set; }
    public MotionStatus Status { get; set; }
    public bool IsMoving { get; set; }
}
