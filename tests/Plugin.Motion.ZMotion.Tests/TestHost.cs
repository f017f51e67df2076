/*
 * Sets up the plugin the way a host would: Container registers and initializes the module, Factory
 * resolves the card factory from it, and Connect builds a card with the fast axis parameters.
 * Connect then initializes the card and resets it to a known state. Ask, WaitStopped, WaitHomed
 * and StartHoming wrap the queries and the polling that the test classes share. All tests talk to
 * one controller, so parallel runs are disabled.
 */
using System.Globalization;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Motion.Models;
using Plugin.Motion.ZMotion.Drivers;
using Prism.Ioc;
using Prism.Modularity;
using Xunit;

// Every test talks to the one stand-in controller at 127.0.0.1, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Motion.ZMotion.Tests;

/// <summary>
/// 按宿主的方式装配插件：模块注册进容器，卡由工厂创建并连接到 127.0.0.1 的控制器。
/// </summary>
internal static class TestHost
{
    public const string Address = "127.0.0.1";

    /// <summary>
    /// 像宿主一样以无参构造创建模块，注册类型并初始化。
    /// </summary>
    public static ContainerExtension Container()
    {
        var container = new ContainerExtension();
        // The module is created through its parameterless constructor, so this fails if it has
        // none.
        var module = (IModule)Activator.CreateInstance(typeof(ZMotionModule))!;
        // Types are registered before OnInitialized runs, in the order a Prism module goes
        // through.
        module.RegisterTypes(container);
        module.OnInitialized(container);
        return container;
    }

    /// <summary>
    /// Each call builds a fresh container, so cards from separate calls do not share one
    /// registration.
    /// </summary>
    public static IMotionCardFactory Factory() => (IMotionCardFactory)Container().Resolve(typeof(IMotionCardFactory));

    /// <summary>
    /// 1000 脉冲/mm、软限位 ±1000 mm 的快速轴参数。
    /// </summary>
    public static AxisParam[] Params() => Enumerable.Range(0, 4).Select(i => new AxisParam
    {
        Index = i, Name = $"A{i}", Type = 1, PulsePerMm = 1000, MaxVelocityMmPerSec = 200, HomeVelocityMmPerSec = 20,
        AccelerationMmPerSec2 = 5000, DecelerationMmPerSec2 = 5000,
        EnableSoftLimit = true, SoftLimitPositiveMm = 1000, SoftLimitNegativeMm = -1000,
    }).ToArray();

    /// <summary>
    /// 连接后所有轴停止、位置清零、伺服下电。
    /// </summary>
    public static ZMotionZmcCard Connect()
    {
        var card = (ZMotionZmcCard)Factory().CreateCard(0, Address);
        // The parameters go in before Initialize, so the axes are named A0 to A3 and use 1000
        // pulses per mm.
        card.ApplyAxisParams(Params());
        Assert.Equal(0, card.Initialize());
        Reset(card);
        return card;
    }

    public static void Reset(IMotionCard card)
    {
        // Stopping first keeps motion from moving an axis away from the zero written next.
        Assert.Equal(0, card.EmergencyStopAll());
        for (int axis = 0; axis < card.AxisCount; axis++)
        {
            Assert.Equal(0, card.SetPosition(axis, 0));
            Assert.Equal(0, card.SetServo(axis, 0));
        }
    }

    /// <summary>
    /// 向控制器查询一个数值。
    /// </summary>
    public static double Ask(ZMotionZmcCard card, string query)
    {
        Assert.Equal(0, card.ExecuteCommand(query, out string response));
        // The reply is parsed with the invariant culture, so a decimal point reads the same on
        // every locale.
        return double.Parse(response, CultureInfo.InvariantCulture);
    }

    public static void WaitStopped(IMotionCard card, params int[] axes)
    {
        var deadline = DateTime.UtcNow.AddSeconds(3);
        // An axis counts as still moving if its done query fails or returns 0, so a failing query
        // runs into the deadline.
        while (axes.Any(axis => card.GetAxisDone(axis, out int done) != 0 || done == 0))
        {
            Assert.True(DateTime.UtcNow < deadline, "the axes did not stop in time");
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// 轮询回零完成状态，直到已回零或超时。
    /// </summary>
    public static bool WaitHomed(ZMotionZmcCard card, int axis, double seconds = 3)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < deadline)
        {
            // Only a successful query that reports homed ends the wait.
            if (card.TryGetHomeCompleted(axis, out bool homed) && homed) return true;
            Thread.Sleep(5);
        }

        // A timeout returns false rather than failing, which lets a test check that homing never
        // completed.
        return false;
    }

    /// <summary>
    /// 伺服上电，从 20 mm 处按模式 1 负向回零。
    /// </summary>
    public static int StartHoming(ZMotionZmcCard card, int axis)
    {
        Assert.Equal(0, card.SetServo(axis, 1));
        Assert.Equal(0, card.AbsMove(axis, 20, 0, 200, 0, 0));
        WaitStopped(card, axis);
        // The HomeMove result is returned unchecked, so each caller asserts on it.
        return card.HomeMove(axis, 1, -1, 100, 0, 0, 0);
    }
}
