/*
 * Registers the mobile push parts as singletons: MobilePush as IMobilePushService,
 * MobilePushMessageSender as IMobilePushSender and InactiveDeviceSweeper as IDisposableService,
 * the type MobilePush's constructor asks for; ConfigureDependencies adds nothing.
 */
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.CoreConfigService;
using Gardalor.ConfigProviding;
using Gardalor.MobilePush;

internal class MobilePushServiceRegistrar : ServiceRegistrarBase
{
  public override void ConfigureDependencies(ContainerSetup diContainer, RegistrationContext context)
  {
  }

  public override void RegisterComponents(ServiceContainer diContainer, RegistrationContext context)
  {
    diContainer.RegisterSingleton<IMobilePushService, Gardalor.MobilePush.MobilePush>();
    diContainer.RegisterSingleton<IMobilePushSender, MobilePushMessageSender>();
    diContainer.RegisterSingleton<IDisposableService, InactiveDeviceSweeper>();
  }
}
