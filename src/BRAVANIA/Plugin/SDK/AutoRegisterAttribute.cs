namespace BRAVANIA.Plugin.SDK;

/// <summary>
/// 标记由宿主扫描插件程序集时自动创建并注册的模块类。
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class AutoRegisterAttribute : Attribute
{
}
