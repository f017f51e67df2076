namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 能报告回零是否完成的运动控制卡。
/// </summary>
public interface IHomeStatusMotionCard
{
    /// <summary>
    /// 读取回零完成状态；读取失败时返回 false。
    /// </summary>
    bool TryGetHomeCompleted(int axisNo, out bool homed);
}
