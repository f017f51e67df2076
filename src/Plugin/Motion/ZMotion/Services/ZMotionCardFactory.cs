using BRAVANIA.Core.Abstractions;
using BRAVANIA.Motion.Abstractions;
using Plugin.Motion.ZMotion.Drivers;

namespace Plugin.Motion.ZMotion.Services;

/// <summary>
/// ZMotion 运动控制卡工厂。
/// <para>
/// 作为插件工厂同时承担器件类型标识与卡实例创建；
/// 总装层通过 ZMotion 插件工厂创建运动控制卡实例。
/// </para>
/// </summary>
internal sealed class ZMotionCardFactory : IMotionCardFactory
{
    private readonly ILogService? _logger;

    /// <summary>
    /// 构造 ZMotion 卡工厂。
    /// </summary>
    public ZMotionCardFactory(ILogService? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// 器件类型标识。
    /// </summary>
    public string CardType => "ZMotion";

    /// <summary>
    /// 器件品牌。
    /// </summary>
    public string Brand => "ZMotion";

    /// <summary>
    /// 器件显示名称。
    /// </summary>
    public string DisplayName => "ZMC 网络控制器";

    /// <summary>
    /// 创建 ZMotion 运动控制卡实例。
    /// </summary>
    /// <param name="cardId">卡索引 0..N</param>
    /// <param name="ipAddress">卡 IP 地址，为空时默认 192.168.0.11</param>
    public IMotionCard CreateCard(int cardId = 0, string? ipAddress = null)
    {
        // A null, empty or whitespace-only address falls back to the default address, so a card is
        // always created with some address.
        var normalizedIp = string.IsNullOrWhiteSpace(ipAddress) ? "192.168.0.11" : ipAddress;
        // Every created card gets the logger captured at factory construction, which may be null.
        return new ZMotionZmcCard(cardId, normalizedIp, _logger);
    }
}
