/*
 * Configuration of one axis in platform units, which IMotionCard.ApplyAxisParams receives as a
 * list and AxisState carries as its Param. Lengths, speeds, accelerations and soft limits are in
 * mm and seconds, and HomeMode picks one of the HomingMode values.
 */
using BRAVANIA.Motion.Enums;

namespace BRAVANIA.Motion.Models;

/// <summary>
/// 轴配置参数（长度单位 mm，时间单位 s）。
/// </summary>
public class AxisParam
{
    public int Index { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Type { get; set; }
    public double PulsePerMm { get; set; }
    public double StartingVelocity { get; set; }
    public double MaxVelocityMmPerSec { get; set; }
    public double HomeVelocityMmPerSec { get; set; }
    public double AccelerationMmPerSec2 { get; set; }
    public double DecelerationMmPerSec2 { get; set; }
    public bool EnableSoftLimit { get; set; }
    public double SoftLimitPositiveMm { get; set; }
    public double SoftLimitNegativeMm { get; set; }
    public HomingMode HomeMode { get; set; }
    public bool AlarmEnable { get; set; }
    public bool HardLimitEnable { get; set; }
}
