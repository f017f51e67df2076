/*
 * Tests the card's connection lifecycle: factory creation with its address fallback, controller
 * search, Initialize, Close and Dispose, and InitializeCom. They also check the rule that every
 * call on an unconnected card returns -1. Each test builds its own card through TestHost.Factory,
 * and only some of them connect.
 */
using BRAVANIA.Motion.Models;
using BRAVANIA.Motion.Requests;
using Plugin.Motion.ZMotion.Drivers;
using Plugin.Motion.ZMotion.SDK;
using Xunit;

namespace Plugin.Motion.ZMotion.Tests;

public class ConnectionTests
{
    [Fact]
    public void Factory_MakesTheCardForTheAddress_AndFallsBackToTheDefault()
    {
        var factory = TestHost.Factory();

        // The card id and the address come straight from the CreateCard arguments.
        var card = (ZMotionZmcCard)factory.CreateCard(3, TestHost.Address);
        Assert.Equal(3, card.CardId);
        Assert.Equal(TestHost.Address, card.IpAddress);
        // A blank address falls back to the factory's default address.
        Assert.Equal("192.168.0.11", ((ZMotionZmcCard)factory.CreateCard(0, " ")).IpAddress);
        Assert.Equal(("ZMotion", "ZMotion", "ZMC 网络控制器"), (factory.CardType, factory.Brand, factory.DisplayName));
    }

    [Fact]
    public void SearchControllers_ListsTheControllerFound()
    {
        Assert.Equal(new[] { TestHost.Address }, ZMotionZmcCard.SearchControllers());
    }

    [Fact]
    public void Initialize_TakesCountsAndBuildsAxes_CloseAndDisposeEndIt_UnreachableStaysClosed()
    {
        var card = (ZMotionZmcCard)TestHost.Factory().CreateCard(0, TestHost.Address);

        // With no axis parameters applied, the counts come from the controller and the axes get
        // default names.
        Assert.Equal(0, card.Initialize());
        Assert.Equal((4, 16, 16), (card.AxisCount, card.DiCount, card.DoCount));
        Assert.Equal(new[] { "Axis0", "Axis1", "Axis2", "Axis3" }, card.Axes.Select(a => a.Name));
        Assert.Equal(0, card.GetStatus());
        Assert.Equal(0, card.Close());
        // GetStatus returns 0 while connected and -1 once closed.
        Assert.Equal(-1, card.GetStatus());

        // A closed card can connect again.
        Assert.Equal(0, card.Initialize());
        card.Dispose();
        Assert.False(card.IsInitialized);

        var unreachable = TestHost.Factory().CreateCard(1, "127.0.0.2");
        // An unreachable address gives 4, which the error table maps to ConnectionFailed, and
        // leaves the card closed.
        Assert.Equal(4, unreachable.Initialize());
        Assert.False(unreachable.IsInitialized);
        Assert.Equal(-1, unreachable.GetStatus());
    }

    [Fact]
    public void InitializeCom_TakesTheControllersAxes_AndHomes()
    {
        using var card = (ZMotionZmcCard)TestHost.Factory().CreateCard(0, TestHost.Address);

        // An argument of 0 fails with 4 without connecting, and 1 succeeds.
        Assert.Equal(4, card.InitializeCom(0));
        Assert.False(card.IsInitialized);
        Assert.Equal(0, card.InitializeCom(1));

        Assert.Equal(4, card.AxisCount);
        Assert.Equal(4, card.Axes.Count);
        // Reset is needed because no Connect call cleared what earlier tests left on the
        // controller.
        TestHost.Reset(card);
        Assert.Equal(0, TestHost.StartHoming(card, 0));
        Assert.True(TestHost.WaitHomed(card, 0));
    }

    [Fact]
    public void EveryCall_OnACardNotConnected_ReturnsMinusOne_AndCloseZero()
    {
        var card = (ZMotionZmcCard)TestHost.Factory().CreateCard(0, TestHost.Address);
        var two = new[] { 0, 1 };
        var line = new LineMoveRequest { Axes = two, TargetPositions = new[] { 1.0, 1.0 }, Velocity = new() { MaxVelocity = 10 } };
        var multi = new MultiAxisMoveRequest { Axes = two, TargetPositions = new[] { 1.0, 1.0 }, Velocity = new() { MaxVelocity = 10 } };

        int[] codes =
        {
            card.GetStatus(), card.AbsMove(0, 1, 0, 10, 0, 0), card.RelMove(0, 1, 0, 10, 0, 0), card.JogMove(0, 0, 10, 0, 0),
            card.HomeMove(0, 1, 1, 10, 0, 0, 0), card.AxisStop(0, 0), card.AxisEStop(0, 0), card.EmergencyStopAll(),
            card.LineMove(0, line), card.ArcMove(0, new ArcMoveRequest()), card.MultiAxisAbsMove(multi), card.MultiAxisRelMove(multi),
            card.GetPosition(0, out _), card.SetPosition(0, 0), card.GetCommandPosition(0, out _), card.GetSpeed(0, out _),
            card.SetServo(0, 1), card.GetServo(0, out _), card.GetAxisDone(0, out _), card.GetAxisStatus(0, out _),
            card.GetDi(0, out _), card.SetDo(0, 1), card.GetDo(0, out _),
            card.GetAd(0, out _), card.GetDa(0, out _), card.SetDa(0, 1),
            card.ExecuteCommand("?MAX_AXIS", out _), card.ConfigureAxis(0, new ZAxisCfg()),
        };

        Assert.All(codes, code => Assert.Equal(-1, code));
        // Home status cannot be read without a connection.
        Assert.False(card.TryGetHomeCompleted(0, out _));
        // Close on a card that never connected still reports success.
        Assert.Equal(0, card.Close());
        card.ApplyAxisParams(new[] { new AxisParam() });
        card.RefreshAxes();
        // Applying parameters and refreshing without a connection build no axes.
        Assert.Empty(card.Axes);
    }
}
