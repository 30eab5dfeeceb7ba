using Gardalor;

/// <summary>
/// Declares a service that pushes stored configuration to servers, using the given collaborators.
/// </summary>
internal interface IConfigSyncService : IService
{
    void SyncConfigToServers(IConfigFileStore fileStore, IServerStatusReceiver statusReceiver, IClientNotifier clientNotifier, IStorageStatusReporter statusReporter, IMonitoringInfoPusher monitoringInfoPusher);
}
