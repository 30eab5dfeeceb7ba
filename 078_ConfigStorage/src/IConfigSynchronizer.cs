using Gardalor;

/// <summary>
/// Brings server configuration in line, using all the collaborators passed in for one run.
/// </summary>
internal interface IConfigSynchronizer : IService
{
  void SynchronizeServerConfig(IConfigFileStorage configFileStorage, TimedServersConnections timedServersConnections,
    VideowallLicenseChecker videowallLicenseChecker, ConnectionSettings connectionSettings, IMonitoringInfoPusher monitoringInfoPusher);
}
