namespace BRAVANIA.Core.Abstractions;

/// <summary>
/// 平台日志服务。
/// </summary>
public interface ILogService
{
    /// <summary>
    /// 记录调试信息。
    /// </summary>
    void Debug(string message);

    /// <summary>
    /// 记录一般信息。
    /// </summary>
    void Info(string message);

    /// <summary>
    /// 记录警告。
    /// </summary>
    void Warn(string message);

    /// <summary>
    /// 记录错误及其异常。
    /// </summary>
    void Error(string message, Exception? exception = null);
}
