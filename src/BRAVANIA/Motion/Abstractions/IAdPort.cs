namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 模拟量输入端口。
/// </summary>
public interface IAdPort
{
}
