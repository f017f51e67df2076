namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 数字量输出端口。
/// </summary>
public interface IDoPort
{
}
