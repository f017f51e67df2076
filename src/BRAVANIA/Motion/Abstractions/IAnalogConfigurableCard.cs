/*
 * Card capability taking AD and DA channel conversion settings; either list may be null.
 */
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 支持模拟量通道换算配置的运动控制卡。
/// </summary>
public interface IAnalogConfigurableCard
{
    void ApplyAnalogCfg(IReadOnlyList<AnalogChannelCfg>? adConfigs, IReadOnlyList<AnalogChannelCfg>? daConfigs);
}
