/*
 * Tests the card's per-axis behaviour against the controller at the test address. The axis
 * parameters given in millimetres must turn into controller values in pulses. The tests also cover
 * raw axis setup, single-axis moves and stops, axis readings, and the bulk refresh of axis
 * snapshots. Each test gets a card from TestHost, drives it through its public methods and reads
 * controller values back with Ask queries, which return numbers in pulses. The tests rely on
 * Connect leaving every axis stopped, at zero and with the servo off.
 */
using BRAVANIA.Motion.Enums;
using Plugin.Motion.ZMotion.Drivers;
using Plugin.Motion.ZMotion.SDK;
using Xunit;
using static Plugin.Motion.ZMotion.Tests.TestHost;

namespace Plugin.Motion.ZMotion.Tests;

public class AxisTests
{
    [Fact]
    public void ApplyAxisParams_BeforeConnecting_IsWrittenByInitialize_AfterConnecting_AtOnce()
    {
        // The card is created but not connected, so the parameters applied next must be held and
        // written when Initialize connects.
        using var card = (ZMotionZmcCard)Factory().CreateCard(0, Address);
        var param = Params();
        (param[1].Type, param[1].PulsePerMm, param[1].MaxVelocityMmPerSec, param[1].HomeVelocityMmPerSec) = (4, 2000, 50, 10);
        (param[1].AccelerationMmPerSec2, param[1].DecelerationMmPerSec2, param[1].SoftLimitPositiveMm, param[1].SoftLimitNegativeMm) = (100, 200, 100, -100);

        card.ApplyAxisParams(param);
        Assert.Equal(0, card.Initialize());

        // The axis name comes from the applied parameters, not the AxisN default that Initialize
        // gives without them.
        Assert.Equal("A1", card.Axes[1].Name);
        // Axis 1 keeps its own 2000 pulses per mm, whatever the other axes use.
        Assert.Equal(0, card.SetPosition(1, 10));
        // DPOS is in pulses: 10 mm at axis 1's 2000 pulses per mm gives 20,000.
        Assert.Equal(20_000, Ask(card, "?DPOS(1)"));
        // Each value is millimetres times 2000. SPEED is 50 mm/s, giving 100,000, and ACCEL and
        // DECEL are 100 and 200, giving 200,000 and 400,000. FASTDEC is the larger of ACCEL and
        // DECEL, 400,000. CREEP is the 10 mm/s home speed, giving 20,000, and the limits of ±100
        // mm give ±200,000.
        Assert.Equal(new double[] { 4, 2000, 100_000, 200_000, 400_000, 400_000, 20_000, 200_000, -200_000 },
            new[] { "ATYPE", "UNITS", "SPEED", "ACCEL", "DECEL", "FASTDEC", "CREEP", "FS_LIMIT", "RS_LIMIT" }.Select(name => Ask(card, $"?{name}(1)")));

        // Once connected, ApplyAxisParams writes at once: 80 mm/s times 2000 gives 160,000.
        param[1].MaxVelocityMmPerSec = 80;
        card.ApplyAxisParams(param);
        Assert.Equal(160_000, Ask(card, "?SPEED(1)"));
    }

    [Fact]
    public void AxisParamRules_PulseFallback_SpeedFloors_CreepCap_FastDecel_DefaultType_SoftLimitsOnlyWhenEnabled()
    {
        using var card = Connect();
        // Presets axis 2's forward limit, so the test can show that disabled soft limits leave it
        // untouched.
        Assert.Equal(0, card.ExecuteCommand("FS_LIMIT(2)=12345", out _));
        // PulseEquiv is the pulses per mm used for axes whose PulsePerMm is 0.
        card.PulseEquiv = 250;
        var param = Params();
        // Axis 0: no pulses per mm, and a max speed below the start speed.
        (param[0].PulsePerMm, param[0].StartingVelocity, param[0].MaxVelocityMmPerSec) = (0, 10, 5);
        // Axis 1: creep above max speed, accel above decel, no type.
        (param[1].Type, param[1].MaxVelocityMmPerSec, param[1].HomeVelocityMmPerSec) = (0, 50, 100);
        (param[1].AccelerationMmPerSec2, param[1].DecelerationMmPerSec2) = (5000, 3000);
        // Axis 2: soft limits disabled.
        (param[2].EnableSoftLimit, param[2].SoftLimitPositiveMm) = (false, 5);

        card.ApplyAxisParams(param);

        Assert.Equal(250, Ask(card, "?UNITS(0)"));
        // The start speed of 10 mm/s times 250 pulses gives 2500.
        Assert.Equal(2500, Ask(card, "?LSPEED(0)"));
        // A max speed of 5 mm/s would give 1250, so it is raised to the 2500 start speed.
        Assert.Equal(2500, Ask(card, "?SPEED(0)"));
        // The 100 mm/s creep is above the 50 mm/s max, so it is capped at 50 times 1000 pulses.
        Assert.Equal(50_000, Ask(card, "?CREEP(1)"));
        // FASTDEC takes the larger of accel 5000 and decel 3000: 5000 times 1000.
        Assert.Equal(5_000_000, Ask(card, "?FASTDEC(1)"));
        // A type of 0 is written as 7.
        Assert.Equal(7, Ask(card, "?ATYPE(1)"));
        // The preset 12345 survives because axis 2 has soft limits disabled.
        Assert.Equal(12345, Ask(card, "?FS_LIMIT(2)"));
    }

    [Fact]
    public void ConfigureAxis_WritesTheRawSetup_AndReturnsTheFailingCallsCode()
    {
        using var card = Connect();
        Assert.Equal(0, card.ExecuteCommand("DATUM_IN(2)=-1", out _));
        var cfg = new ZAxisCfg { AxisType = 1, Units = 500, Accel = 1e5f, Decel = 2e5f, FastDec = 3e5f, AlmIn = 15, SoftLimitEnable = true, FsLimit = 50_000, RsLimit = -50_000 };

        // The values go to the controller as given, with no millimetre scaling: Units 500 reads
        // back as 500 and Accel 1e5 as 1e5.
        Assert.Equal(0, card.ConfigureAxis(2, cfg));
        Assert.Equal(new double[] { 1, 500, 1e5, 2e5, 3e5, -1, 15, 50_000, -50_000 },
            new[] { "ATYPE", "UNITS", "ACCEL", "DECEL", "FASTDEC", "DATUM_IN", "ALM_IN", "FS_LIMIT", "RS_LIMIT" }.Select(name => Ask(card, $"?{name}(2)")));

        // Input 99 does not exist: that write fails, the others still go through.
        (cfg.AxisType, cfg.FwdIn) = (2, 99);
        // The result is the code of the failed input write.
        Assert.Equal(3, card.ConfigureAxis(2, cfg));
        // ATYPE is still written as 2 even though a later write failed.
        Assert.Equal(2, Ask(card, "?ATYPE(2)"));
        // Axis 9 is beyond the four axes and gives 6, which the error table maps to AxisError.
        Assert.Equal(6, card.ConfigureAxis(9, cfg));
    }

    [Fact]
    public void SingleAxisMoves_AbsRelJog_AndStop()
    {
        using var card = Connect();

        Assert.Equal(0, card.AbsMove(0, 20, 0, 200, 0, 0));
        WaitStopped(card, 0);
        // A relative move of -5 from 20 mm leaves the axis at 15 mm.
        Assert.Equal(0, card.RelMove(0, -5, 0, 200, 0, 0));
        WaitStopped(card, 0);
        Assert.Equal(0, card.GetPosition(0, out double position));
        Assert.Equal(15, position, 3);

        Assert.Equal(0, card.JogMove(1, 0, -100, 0, 0));
        Thread.Sleep(30);
        // After the stop the position must hold still, so two readings 30 ms apart are equal.
        Assert.Equal(0, card.AxisStop(1, 0));
        card.GetPosition(1, out double stoppedAt);
        Thread.Sleep(30);
        card.GetPosition(1, out position);
        // A negative position shows that the jog ran in the negative direction.
        Assert.True(stoppedAt < 0);
        Assert.Equal(stoppedAt, position);
    }

    [Fact]
    public void EmergencyStops_StopTheAxes_AndClearHomed()
    {
        using var card = Connect();
        // Homing first sets the homed flag, so the emergency stop can be seen to clear it.
        Assert.Equal(0, StartHoming(card, 0));
        Assert.True(WaitHomed(card, 0));
        Assert.Equal(0, card.JogMove(0, 0, 100, 0, 0));

        // An emergency stop clears the homed flag; HomingTests show that a plain stop keeps it.
        Assert.Equal(0, card.AxisEStop(0, 0));
        WaitStopped(card, 0);
        Assert.True(card.TryGetHomeCompleted(0, out bool homed));
        Assert.False(homed);

        Assert.Equal(0, StartHoming(card, 1));
        Assert.True(WaitHomed(card, 1));
        Assert.Equal(0, card.JogMove(2, 0, 100, 0, 0));
        Assert.Equal(0, card.JogMove(3, 0, -100, 0, 0));
        // One call stops every axis and clears axis 1's homed flag.
        Assert.Equal(0, card.EmergencyStopAll());
        WaitStopped(card, 1, 2, 3);
        Assert.True(card.TryGetHomeCompleted(1, out homed));
        Assert.False(homed);
    }

    [Fact]
    public void AxisReadings_PositionSpeedServoDoneAndStatus()
    {
        using var card = Connect();

        // SetPosition sets both the feedback and the command position to 12.5 mm.
        Assert.Equal(0, card.SetPosition(0, 12.5));
        card.GetPosition(0, out double position);
        card.GetCommandPosition(0, out double commanded);
        Assert.Equal((12.5, 12.5), (position, commanded));

        Assert.Equal(0, card.SetServo(0, 1));
        card.GetServo(0, out int servo);
        Assert.Equal(1, servo);

        Assert.Equal(0, card.JogMove(0, 0, 100, 0, 0));
        card.GetSpeed(0, out double speed);
        card.GetAxisDone(0, out int done);
        card.GetAxisStatus(0, out int status);
        // The reported speed is in mm/s and equals the jog speed.
        Assert.Equal(100, speed, 3);
        Assert.Equal(0, done);
        // Only the two low status bits are checked while the axis jogs with the servo on.
        Assert.Equal(0b11, status & 0b11);
        card.AxisStop(0, 0);
    }

    [Fact]
    public void RefreshAxes_FillsPositionServoStatusAndMoving()
    {
        using var card = Connect();
        Assert.Equal(0, card.SetServo(0, 1));
        Assert.Equal(0, card.AbsMove(0, 5, 0, 200, 0, 0));
        // A reverse limit of -2000 pulses is -2 mm at 1000 pulses per mm, so the jog stops there.
        Assert.Equal(0, card.ExecuteCommand("RS_LIMIT(1)=-2000", out _));
        Assert.Equal(0, card.JogMove(1, 0, -200, 0, 0));
        WaitStopped(card, 0, 1);
        Assert.Equal(0, card.JogMove(2, 0, 100, 0, 0));

        // One call fills position, servo, status, speed and moving for every axis.
        card.RefreshAxes();

        var (axis0, axis1, axis2) = (card.Axes[0], card.Axes[1], card.Axes[2]);
        Assert.Equal((5.0, true, MotionStatus.ServoReady, false), (Math.Round(axis0.PositionMm, 3), axis0.IsServoOn, axis0.Status, axis0.IsMoving));
        // Axis 1 stopped at its reverse limit with the servo off, so its status is Negative alone.
        Assert.Equal((-2.0, MotionStatus.Negative), (Math.Round(axis1.PositionMm, 3), axis1.Status));
        Assert.True(axis2.IsMoving);
        Assert.Equal(100, axis2.SpeedMmPerSec, 3);
        card.AxisStop(2, 0);
    }
}
