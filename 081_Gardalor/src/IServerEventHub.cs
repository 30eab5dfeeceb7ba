/*
 * Raises server events for availability, for a channel's archive starting and stopping, and for
 * config changes. It also exposes the license store and offers calls that save license parameters
 * and set the server state.
 */
using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;

public interface IServerEventHub : IReplicationArchiveProvider
{
  event Action<AvailabilityStatus> AvailabilityChanged;

  event Action<Guid> ChannelArchiveStarted;

  event Action<Guid> ChannelArchiveStopped;

  event Action<SingleServerConfig> SingleServerConfigChanged;

  ILicenseStore LicenseStore { get; }

  void SaveLicenseParams(LicParams licParams);

  void SetServerState(ServerStates serverState);
}
