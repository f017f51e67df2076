// Stand-in for the Prism modular framework the host application runs on (no registry serves it).
// Only the members the plug-in and its host call; the container hands all work on to
// Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;

namespace Prism.Ioc
{
    /// <summary>
    /// 模块注册类型时使用的容器。
    /// </summary>
    public interface IContainerRegistry
    {
    }

    /// <summary>
    /// 按类型或名称解析服务的容器。
    /// </summary>
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
    }

    /// <summary>
    /// 既能注册又能解析的容器。
    /// </summary>
    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        /// <summary>
        /// 导入服务集合中的全部注册。
        /// </summary>
        void Populate(IServiceCollection services);
    }

    /// <summary>
    /// 基于 Microsoft.Extensions.DependencyInjection 的容器；按名称解析即按键解析。
    /// </summary>
    public sealed class ContainerExtension : IContainerExtension
    {
        private readonly IServiceCollection _services = new ServiceCollection();
        private ServiceProvider? _provider;

        public void Populate(IServiceCollection services)
        {
            foreach (var descriptor in services) _services.Add(descriptor);
            // Later registrations are seen by building the provider again on the next resolve.
            _provider = null;
        }

        public object Resolve(Type type) => Provider.GetRequiredService(type);

        public object Resolve(Type type, string name) => Provider.GetRequiredKeyedService(type, name);

        private ServiceProvider Provider => _provider ??= _services.BuildServiceProvider();
    }
}

namespace Prism.Modularity
{
    /// <summary>
    /// 插件模块：先注册类型，全部模块注册后再初始化。
    /// </summary>
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }
}
