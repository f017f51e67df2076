/*
 * Checks that the module's registrations resolve one card instance whether requested plain, keyed
 * by the vendor name or by its concrete type, and that the factory resolves with the matching card
 * type.
 */
using BRAVANIA.Motion.Abstractions;
using Plugin.Motion.ZMotion.Drivers;
using Xunit;

namespace Plugin.Motion.ZMotion.Tests;

public class ModuleRegistrationTests
{
    [Fact]
    public void RegisterTypes_ResolvesOneCardPlainAndKeyed_AndTheFactory()
    {
        var container = TestHost.Container();

        var plain = container.Resolve(typeof(IMotionCard));
        var keyed = container.Resolve(typeof(IMotionCard), "ZMotion");
        Assert.IsType<ZMotionZmcCard>(plain);
        Assert.Same(plain, keyed);
        Assert.Same(plain, container.Resolve(typeof(ZMotionZmcCard)));
        Assert.Equal("ZMotion", ((IMotionCardFactory)container.Resolve(typeof(IMotionCardFactory))).CardType);
    }
}
