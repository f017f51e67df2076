/*
 * Card capability that takes names for digital input, digital output, analog input and analog
 * output channels, given as four separate lists.
 */
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 支持 I/O 通道命名的运动控制卡。
/// </summary>
public interface INamedChannelMotionCard
{
    void ApplyChannelNames(IReadOnlyList<ChannelParam> diChannels,
                           IReadOnlyList<ChannelParam> doChannels,
                           IReadOnlyList<ChannelParam> aiChannels,
                           IReadOnlyList<ChannelParam> aoChannels);
}
