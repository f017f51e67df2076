using Xunit;

namespace Plugin.Motion.ZMotion.Tests;

public class ConnectionTests
{
    [Fact]
    public void InitializeCom_TakesTheControllersAxes_AndHomes()
    {
        using var card = (Drivers.ZMotionZmcCard)TestHost.Factory().CreateCard(0, TestHost.Address);

        Assert.Equal(4, card.InitializeCom(0));
        Assert.False(card.IsInitialized);
        Assert.Equal(0, card.InitializeCom(1));

        Assert.Equal(4, card.AxisCount);
        Assert.Equal(4, card.Axes.Count);
        TestHost.Reset(card);
        Assert.Equal(0, TestHost.StartHoming(card, 0));
        Assert.True(TestHost.WaitHomed(card, 0));
    }
}
