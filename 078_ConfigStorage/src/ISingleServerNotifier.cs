/*
 * Declares callbacks for a server being added or removed, for availability changes and for a
 * changed single-server config.
 */
using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.ConfigProviding;

internal interface ISingleServerNotifier : IService
{
  void OnServerRemoved(Guid serverId);

  void OnServerAdded(Guid serverId);

  void OnAvailabilityChanged(AvailabilityStatus availabilityStatus);

  void NotifyAboutSingleServerConfigChanged(SingleServerConfig singleServerConfig);
}
