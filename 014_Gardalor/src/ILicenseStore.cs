using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;

/// <summary>
/// The configuration store's side the server talks to about itself (078's ClusterReplicationService):
/// it keeps the server's licence, is told the server's state, checks the licence against the common
/// configuration and tells the server when its single-server configuration changes, when the store's
/// availability changes and when a server's channels start or stop.
/// </summary>
public interface ILicenseStore : IReplicationArchiveProvider
{
    event Action<SingleServerConfig> SingleServerConfigChanged;

    void AddAvailabilityStatusChanged(Action<AvailabilityStatus> handler);

    void AddChannelStarted(Action<Guid> handler);

    void AddChannelStopped(Action<Guid> handler);

    bool IsLicenseParamsIncorrect(LicParams licParams);

    void SaveLicenseParams(LicParams licParams);

    void NotifyServerStateChanged(ServerStates serverState);
}
