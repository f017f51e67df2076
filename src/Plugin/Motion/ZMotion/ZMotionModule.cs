/*
 * Registers the ZMotion card and card factory at module load. Registrations are collected in a
 * ServiceCollection and copied into the Prism container in a single Populate call, so every
 * registration must be added before that call.
 */
using Microsoft.Extensions.DependencyInjection;
using Plugin.Motion.ZMotion.Drivers;
using Plugin.Motion.ZMotion.Services;
using Prism.Ioc;
using Prism.Modularity;
using BRAVANIA.Motion.Abstractions;
using BRAVANIA.Plugin.SDK;
using BRAVANIA.Plugin.SDK.Registration;

namespace Plugin.Motion.ZMotion
{
    /// <summary>
    /// ZMotion 运动控制器插件模块。
    /// </summary>
    /// <remarks>
    /// 插件扫描器约定：
    /// <list type="bullet">
    ///   <item><description>Assembly 包含的具体单模块类需能以无参构造函数实例化</description></item>
    ///   <item><description>每个 ZMotion 卡实例由 Factory 按卡索引与 IP 单独创建</description></item>
    /// </list>
    /// </remarks>
    [AutoRegister]
    public class ZMotionModule : IModule
    {
        /// <summary>
        /// 注册 ZMotion 特有驱动与工厂。
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The cast requires the registry to also implement IContainerExtension; otherwise it
            // throws InvalidCastException.
            var services = new ServiceCollection();
            services.AddSingleton<ZMotionZmcCard>();
            // Plain and "ZMotion"-keyed IMotionCard requests both resolve through the
            // ZMotionZmcCard singleton registration.
            services.AddSingletonAlias<IMotionCard, ZMotionZmcCard>();
            services.AddKeyedSingletonAlias<IMotionCard, ZMotionZmcCard>("ZMotion");
            // This must run before Populate, or the factory registrations would not reach the
            // container.
            ConfigureManual(services);
            ((IContainerExtension)containerRegistry).Populate(services);
        }

        private void ConfigureManual(IServiceCollection services)
        {
            // Cards that the factory creates are new instances, separate from the singleton card
            // registered above.
            services.AddSingleton<ZMotionCardFactory>();
            services.AddSingletonAlias<IMotionCardFactory, ZMotionCardFactory>();
        }

        /// <summary>
        /// 模块初始化完成后执行。
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
