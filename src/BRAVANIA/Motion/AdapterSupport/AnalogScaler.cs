/*
 * Converts analog channel values linearly between raw counts and physical units, treating 2^bits −
 * 1 as full scale and mapping it onto rangeMin..rangeMax. The config overloads return the value
 * unchanged when there is no config or it needs no conversion; otherwise they defer to the numeric
 * overloads. The numeric overloads also return the value unchanged when bits ≤ 0 or the range is
 * empty or inverted.
 */
using System;
using BRAVANIA.Motion.Models;

namespace BRAVANIA.Motion.AdapterSupport;

/// <summary>
/// 模拟量原始值与物理量之间的线性换算。
/// </summary>
internal static class AnalogScaler
{
    /// <summary>
    /// 按通道配置将原始值换算为物理量；配置为空或无需换算时原样返回。
    /// </summary>
    public static double RawToPhysical(double rawValue, AnalogChannelCfg? config)
    {
        if (config is null || !config.NeedsConversion)
        {
            return rawValue;
        }

        return RawToPhysical(rawValue, config.ResolutionBits, config.RangeMin, config.RangeMax);
    }

    /// <summary>
    /// 按通道配置将物理量换算为原始值；配置为空或无需换算时原样返回。
    /// </summary>
    public static double PhysicalToRaw(double physicalValue, AnalogChannelCfg? config)
    {
        if (config is null || !config.NeedsConversion)
        {
            return physicalValue;
        }

        return PhysicalToRaw(physicalValue, config.ResolutionBits, config.RangeMin, config.RangeMax);
    }

    /// <summary>
    /// 按分辨率位数与量程将原始值换算为物理量；参数无效时原样返回。
    /// </summary>
    public static double RawToPhysical(double rawValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        if (resolutionBits <= 0 || rangeMax <= rangeMin)
        {
            return rawValue;
        }

        // Example: 12 bits gives 4095, so a raw 2047.5 over a 0..10 range becomes 5.0. Raw values
        // are not clamped, so out-of-range counts extrapolate past the range.
        long fullScale = (1L << resolutionBits) - 1L;
        return rawValue / fullScale * (rangeMax - rangeMin) + rangeMin;
    }

    /// <summary>
    /// 按分辨率位数与量程将物理量换算为原始值，结果限制在 0..满量程；参数无效时原样返回。
    /// </summary>
    public static double PhysicalToRaw(double physicalValue, int resolutionBits, double rangeMin, double rangeMax)
    {
        if (resolutionBits <= 0 || rangeMax <= rangeMin)
        {
            return physicalValue;
        }

        long fullScale = (1L << resolutionBits) - 1L;
        // Example: 12 bits over −10..10 turns physical 0 into 2047.5. Physical 12 would give
        // 4504.5, which is clamped to 4095. The result is not rounded.
        double raw = (physicalValue - rangeMin) / (rangeMax - rangeMin) * fullScale;
        return Math.Clamp(raw, 0d, fullScale);
    }
}
