/*
 * Extends the replication archive contract with saving and checking license parameters, setting
 * server state, an Archive descriptor, and events for availability changes, servers added or
 * removed, and single-server config changes.
 */
using Gardalor;
using Gardalor.Config;

public interface ILicensedArchiveProvider : Gardalor.ConfigProviding.IReplicationArchiveProvider
{
  void SaveLicenseParams(LicParams licParams);
  void SetServerState(ServerStates status);

  bool IsLicenseParamsIncorrect(LicParams licParams);

  event System.Action<Gardalor.Common.AvailabilityStatus> AvailabilityChanged;
  event System.Action<System.Guid> ServerAdded;
  event System.Action<System.Guid> ServerRemoved;
  event System.Action<Gardalor.ConfigProviding.SingleServerConfig> SingleServerConfigChanged;

  ArchiveDescriptor Archive { get; }
}
