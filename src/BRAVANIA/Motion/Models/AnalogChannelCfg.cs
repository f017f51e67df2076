/*
 * Per-channel analog conversion setting: whether to convert, resolution in bits, and value range.
 */
namespace BRAVANIA.Motion.Models;

/// <summary>
/// 模拟量通道换算配置。
/// </summary>
public class AnalogChannelCfg
{
    public bool NeedsConversion { get; set; }
    public int ResolutionBits { get; set; }
    public double RangeMin { get; set; }
    public double RangeMax { get; set; }
}
