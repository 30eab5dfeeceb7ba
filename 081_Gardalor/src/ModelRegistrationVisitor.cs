// ReSharper disable once CheckNamespace
public class ModelRegistrationVisitor : ConfigurationVisitorBase
{
    #region Public Methods and Operators

    /// <summary>
    /// Adds nothing to the primary container; this visitor's registrations are all made in
    /// RegisterTypes.
    /// </summary>
    public override void VisitPrimary(IContainerBuilder containerBuilder, IModuleContext context)
    {
    }

    /// <summary>
    /// Binds four contracts to their implementations; resolving ConnectedClientsInfoStorage yields
    /// a ClientConnectionsService, and the two client registry interfaces resolve to separate
    /// classes.
    /// </summary>
    public override void RegisterTypes(IServiceRegistrar registrar, IModuleContext context)
    {
        registrar.Register<IClientConnectionLimiter, ClientConnectionLimiter>();
        registrar.Register<ConnectedClientsInfoStorage, ClientConnectionsService>();
        registrar.Register<IRemoteClientRegistry, ClientConnectionManager>();
        registrar.Register<IRemoteClientRegistry2, MultiServerConnectionsService>();
    }
    #endregion
}
