namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 模拟量输出端口。
/// </summary>
public interface IDaPort
{
}
