/*
 * Declares a service that exposes an auth checker, a config reader, a config writer and an archive
 * registry, and that synchronizes server config using a file store, timed connections, licensing,
 * connection settings and monitoring.
 */
using Gardalor;
using Gardalor.ConfigProviding;

internal interface IConfigSynchronizer : IService
{
  AuthorizationService AuthInfoChecker { get; }

  IServerConfigProvider ConfigStorageReader { get; }

  IConfigSaver ConfigWriter { get; }

  ArchiveServerRegistry MultiServerArchiveInfoKeeper { get; }

  void SynchronizeServerConfig(IConfigFileStorage configFileStorage, TimedServersConnections timedServersConnections,
    VideowallLicenseChecker videowallLicenseChecker, ConnectionSettings connectionSettings, IMonitoringInfoPusher monitoringInfoPusher);
}
