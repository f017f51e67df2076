/*
 * Tests digital and analog I/O and raw commands on a connected card. Digital outputs are expected
 * to appear on the matching inputs, and analog outputs on the matching analog inputs. Analog
 * channels are scaled between physical units and raw counts only when a config asks for
 * conversion. The tests also cover raw command replies and error codes, and check that applying
 * channel names changes nothing.
 */
using BRAVANIA.Motion.Models;
using Xunit;
using static Plugin.Motion.ZMotion.Tests.TestHost;

namespace Plugin.Motion.ZMotion.Tests;

public class IoTests
{
    /// <summary>
    /// With 12 bits, full scale is 4095 counts for the 0 to 10 range, so 5 units gives 2047.5
    /// counts.
    /// </summary>
    private static readonly AnalogChannelCfg TwelveBitsTenVolts = new() { NeedsConversion = true, ResolutionBits = 12, RangeMin = 0, RangeMax = 10 };

    [Fact]
    public void DigitalOutputs_ReadBackAndReachTheInputs()
    {
        using var card = Connect();

        Assert.Equal(0, card.SetDo(3, 1));
        card.GetDo(3, out int output);
        card.GetDi(3, out int input);
        // Output 3 reads back as set and also shows up on input 3.
        Assert.Equal((1, 1), (output, input));
        Assert.Equal(0, card.SetDo(3, 0));
        card.GetDi(3, out input);
        Assert.Equal(0, input);
    }

    [Fact]
    public void AnalogChannels_InPhysicalUnits()
    {
        using var card = Connect();
        card.ApplyAnalogCfg(new[] { TwelveBitsTenVolts }, new[] { TwelveBitsTenVolts });

        Assert.Equal(0, card.SetDa(0, 5));
        card.GetDa(0, out double da);
        card.GetAd(0, out double ad);
        // The analog input reads back the 5 written to the output, scaled by the same config.
        Assert.Equal((5.0, 5.0), (Math.Round(da, 4), Math.Round(ad, 4)));
        Assert.Equal(2047.5, Ask(card, "?AOUT(0)"));
    }

    [Fact]
    public void AnalogScaling_ClampsToFullScale_AndPassesThroughWithoutConversion()
    {
        using var card = Connect();
        // There are no AD configs, DA channel 0 is scaled, and DA channel 1 is set to skip
        // conversion.
        card.ApplyAnalogCfg(null, new[] { TwelveBitsTenVolts, new AnalogChannelCfg { NeedsConversion = false, ResolutionBits = 12, RangeMax = 10 } });

        card.SetDa(0, 12);
        // 12 units is above the range maximum of 10, so it is clamped to full scale, 4095; -1 is
        // clamped to 0 below.
        Assert.Equal(4095, Ask(card, "?AOUT(0)"));
        card.SetDa(0, -1);
        Assert.Equal(0, Ask(card, "?AOUT(0)"));
        // Channel 1 says no conversion, channel 2 has no config, and AD has no configs at all.
        card.SetDa(1, 3);
        card.SetDa(2, 7);
        card.GetAd(2, out double ad);
        // Unscaled channels write and read the raw value: 3 and 7 pass through unchanged.
        Assert.Equal((3.0, 7.0, 7.0), (Ask(card, "?AOUT(1)"), Ask(card, "?AOUT(2)"), ad));
    }

    [Fact]
    public void ExecuteCommand_ReturnsTheControllersAnswer()
    {
        using var card = Connect();

        Assert.Equal(0, card.ExecuteCommand("?MAX_AXIS", out string axes));
        // The reply comes back as the controller's text.
        Assert.Equal("4", axes);
        Assert.Equal(0, card.ExecuteCommand("SPEED(2)=1234", out _));
        Assert.Equal(1234, Ask(card, "?SPEED(2)"));
        // An unknown command gives 3, which the error table maps to InvalidArgument.
        Assert.Equal(3, card.ExecuteCommand("NO_SUCH_THING", out _));
    }

    [Fact]
    public void ApplyChannelNames_ChangesNothing()
    {
        using var card = Connect();
        var names = new[] { new ChannelParam { Index = 0, Name = "Door" } };

        card.ApplyChannelNames(names, names, names, names);

        // No ports are created and the axis keeps the A0 name from the applied parameters.
        Assert.Empty(card.DiPorts);
        Assert.Empty(card.DoPorts);
        Assert.Equal("A0", card.Axes[0].Name);
    }
}
