namespace BRAVANIA.Motion.Abstractions;

/// <summary>
/// 数字量输入端口。
/// </summary>
public interface IDiPort
{
}
