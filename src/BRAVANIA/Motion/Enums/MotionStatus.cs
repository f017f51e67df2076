/*
 * Axis status bit flags that combine; ServoReady with Origin gives 17.
 */
namespace BRAVANIA.Motion.Enums;

/// <summary>
/// 平台统一轴状态标志。
/// </summary>
[Flags]
public enum MotionStatus
{
    None = 0,
    ServoReady = 1 << 0,
    Positive = 1 << 1,
    Negative = 1 << 2,
    ServoAlarm = 1 << 3,
    Origin = 1 << 4,
}
