namespace BRAVANIA.Plugin.SDK.Registration;

/// <summary>
/// 标记类以指定名称提供 <typeparamref name="TService"/> 服务。
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class NamedAttribute<TService>(string name) : Attribute
{
    /// <summary>
    /// 服务名称。
    /// </summary>
    public string Name { get; } = name;
}
