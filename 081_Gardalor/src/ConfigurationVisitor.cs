/// <summary>
/// Registers the mobile push services and picks one IVersionProvider implementation: the cloud name
/// provider when the context is in cloud mode, otherwise the other name provider, with the early
/// return preventing a double registration.
/// </summary>
class ConfigurationVisitor : ConfigurationVisitorBase
{
    public override void VisitNodeBefore(IContainerBuilder builder, IModuleContext context)
    {
    }

    public override void VisitNodeAfter(IServiceRegistrar registrar, IModuleContext context)
    {
        registrar.Register<IMobilePushService2, MobilePushService>();
        registrar.Register<IMobilePushSender, PushMessageSender>();
        registrar.Register<IDeviceTokenRefresher, DeviceTokenRefresher>();
        if (context.IsCloudMode())
        {
            registrar.Register<IVersionProvider, CloudServiceNameProvider>();
            return;
        }

        registrar.Register<IVersionProvider, MacroscopServiceNameProvider>();
    }
}
