/*
 * Creates cards of one CardType; the host resolves it from the container and builds card 0 at an
 * address.
 */
namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 运动控制卡工厂：标识器件类型并按卡索引与地址创建卡实例。
/// </summary>
public interface IMotionCardFactory
{
    string CardType { get; }
    string Brand { get; }
    string DisplayName { get; }
    IMotionCard CreateCard(int cardId = 0, string? ipAddress = null);
}
