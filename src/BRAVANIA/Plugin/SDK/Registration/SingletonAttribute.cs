namespace BRAVANIA.Plugin.SDK.Registration;

/// <summary>
/// 标记类以单例形式提供 <typeparamref name="TService"/> 服务。
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class SingletonAttribute<TService> : Attribute
{
}
