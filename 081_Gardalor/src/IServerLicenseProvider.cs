/*
 * A replication archive provider that raises events when availability changes, archives are
 * created or deleted, or the single-server config changes. It also exposes the archive, saves and
 * checks license parameters and sets the server state.
 */
using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.ConfigProviding;

public interface IServerLicenseProvider : IReplicationArchiveProvider
{
    event Action<AvailabilityStatus> AvailabilityChanged;
    event Action<Guid> ArchiveCreated;
    event Action<Guid> ArchiveDeleted;

    event Action<SingleServerConfig> SingleServerConfigChanged;

    IReplicationArchive ArchiveProvider { get; }

    void SaveLicenseParams(Gardalor.Config.LicParams licParams);

    void SetServerState(ServerStates kernelServerState);

    bool IsLicenseParamsIncorrect(Gardalor.Config.LicParams licParams);
}
