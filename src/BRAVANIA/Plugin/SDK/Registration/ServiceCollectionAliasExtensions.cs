using Microsoft.Extensions.DependencyInjection;

namespace BRAVANIA.Plugin.SDK.Registration;

/// <summary>
/// 服务别名注册：别名解析到已注册的实现单例，所有查找得到同一实例。
/// </summary>
public static class ServiceCollectionAliasExtensions
{
    /// <summary>
    /// 将 <typeparamref name="TService"/> 注册为解析已注册 <typeparamref name="TImpl"/> 的单例。
    /// </summary>
    public static IServiceCollection AddSingletonAlias<TService, TImpl>(this IServiceCollection services)
        where TService : class
        where TImpl : class, TService
        => services.AddSingleton<TService>(provider => provider.GetRequiredService<TImpl>());

    /// <summary>
    /// 将 <typeparamref name="TService"/> 按键注册为解析已注册 <typeparamref name="TImpl"/> 的单例。
    /// </summary>
    public static IServiceCollection AddKeyedSingletonAlias<TService, TImpl>(this IServiceCollection services, object? key)
        where TService : class
        where TImpl : class, TService
        => services.AddKeyedSingleton<TService>(key, (provider, _) => provider.GetRequiredService<TImpl>());
}
