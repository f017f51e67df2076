/*
 * Raw per-axis settings kept as plain mutable fields; the four input numbers default to -1, so a
 * new instance changes no input mapping until they are set.
 */
namespace Plugin.Motion.ZMotion.SDK;

/// <summary>
/// ZMotion 轴的原始配置（脉冲单位），由 <c>ZMotionZmcCard.ConfigureAxis</c> 写入控制器。
/// 输入口编号为负数时不修改该输入映射。
/// </summary>
public class ZAxisCfg
{
    public int AxisType;
    public float Units;
    public float Accel;
    public float Decel;
    public float FastDec;
    public int DatumIn = -1;
    public int AlmIn = -1;
    public int FwdIn = -1;
    public int RevIn = -1;
    public bool SoftLimitEnable;
    public float FsLimit;
    public float RsLimit;
}
