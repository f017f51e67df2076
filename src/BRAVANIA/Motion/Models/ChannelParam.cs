namespace BRAVANIA.Motion.Models;

/// <summary>
/// I/O 通道命名参数。
/// </summary>
public class ChannelParam
{
    public int Index { get; set; }
    public string Name { get; set; } = string.Empty;
}
