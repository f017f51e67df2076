using BRAVANIA.Motion.Enums;
using Xunit;

namespace Plugin.Motion.ZMotion.Tests;

public class HomingTests
{
    [Fact]
    public void HomeMove_CompletesAtZero_AndShowsOrigin()
    {
        using var card = TestHost.Connect();

        Assert.Equal(0, TestHost.StartHoming(card, 0));

        Assert.True(TestHost.WaitHomed(card, 0));
        card.RefreshAxis(0);
        Assert.Equal(0, card.Axes[0].PositionMm, 3);
        Assert.Equal(MotionStatus.ServoReady | MotionStatus.Origin, card.Axes[0].Status);
    }

    [Fact]
    public void HomeTracking_StopKeepsHomed_ServoOffClears_AbortedRunNeverCompletes_UnknownModeRefused()
    {
        using var card = TestHost.Connect();
        Assert.Equal(0, TestHost.StartHoming(card, 0));
        Assert.True(TestHost.WaitHomed(card, 0));

        // A plain stop after homing keeps the homed state.
        Assert.Equal(0, card.AxisStop(0, 0));
        Assert.True(card.TryGetHomeCompleted(0, out bool homed) && homed);

        // Servo off clears it, and it stays cleared when the servo comes back.
        Assert.Equal(0, card.SetServo(0, 0));
        Assert.True(card.TryGetHomeCompleted(0, out homed));
        Assert.False(homed);
        Assert.Equal(0, card.SetServo(0, 1));
        Assert.True(card.TryGetHomeCompleted(0, out homed));
        Assert.False(homed);

        // A run stopped half way never counts as homed.
        Assert.Equal(0, TestHost.StartHoming(card, 1));
        Assert.Equal(0, card.AxisStop(1, 0));
        Assert.False(TestHost.WaitHomed(card, 1, 0.5));

        Assert.Equal(-1, card.HomeMove(0, 5, 1, 100, 0, 0, 0));
    }
}
