/*
 * Declares service lifecycle and configuration contracts: a managed service with shutdown and
 * disposal, and a per-request state control that takes a mode and a timeout in milliseconds. It
 * also declares a configuration hub that raises availability, server and configuration events,
 * along with network timing defaults.
 */
using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;

public interface IManagedService : IService, IDisposable
{
    void Shutdown();
}

[ServiceRegMode(ServiceRegModeAttribute.Mode.Request)]
public interface IServiceStateControl : IService, IServiceLifecycle
{
    void SetMode(int mode);

    void ApplyTimeout(int timeoutMs);

    void Reset();
}

public interface IConfigurationHub : IReplicationArchiveProvider
{
    event Action<AvailabilityStatus> AvailabilityChanged;

    event Action<Guid> ServerAdded;

    event Action<Guid> ServerRemoved;

    event Action<SingleServerConfig> SingleServerConfigChanged;

    ReplicationArchiveSettings ReplicationArchive { get; }

    void SaveLicenseParams(LicParams licParams);

    void SetServerState(ServerStates state);
}

internal interface IDeviceIdentityProvider
{
    string GetDeviceId();
}

public static class NetworkDefaults
{
    /// <summary>
    /// Timeouts are in milliseconds, so 10000 is ten seconds and 15000 is fifteen seconds.
    /// </summary>
    public const int DefaultTimeoutMs = 10000;
    public const int LongTimeoutMs = 15000;
    public const int ConnectTimeoutMs = 10000;
    public const int MaxRetryCount = 3;
}
