namespace BRAVANIA.Motion.Enums;

/// <summary>
/// 平台回零模式。
/// </summary>
public enum HomingMode
{
    /// <summary>以当前位置为零点。</summary>
    CurrentPosition = 0,
    /// <summary>找 Z 相信号。</summary>
    IndexPulse = 1,
    /// <summary>找原点开关。</summary>
    HomeSwitch = 2,
    /// <summary>找限位开关。</summary>
    LimitSwitch = 3,
    /// <summary>找原点开关后再找 Z 相信号。</summary>
    HomeSwitchThenIndex = 4,
}
