using Gardalor;

public partial class ServerHost
{
    // The external-system data synchronization (066: the face module's persons kept in step with an external system's,
    // when the server's settings enable it).
    private IExternalSystemSynchronizer externalSystemSynchronizer;
    private bool externalSystemSyncStarted;

    /// <summary>The synchronization and its storage of the external systems' face provider factories, which get those
    /// the plug-ins registered with the plug-in host.</summary>
    private void ConstructExternalSystemSync(IServiceLocator serviceLocator)
    {
        var storage = serviceLocator.Resolve<IExternalSystemStorage>();
        foreach (var factory in PluginFactory.GetDeviceRegistry().FaceProviderFactories)
            storage.AddFaceProviderFactory(factory.Key, factory.Value);
        externalSystemSynchronizer = serviceLocator.Resolve<IExternalSystemSynchronizer>();
    }

    /// <summary>Once a run, at the end of its first start (a critical config reload does not start it again).</summary>
    private void StartExternalSystemSync()
    {
        if (externalSystemSyncStarted)
            return;
        externalSystemSyncStarted = true;
        externalSystemSynchronizer.Start();
    }
}
