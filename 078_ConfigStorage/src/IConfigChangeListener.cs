/*
 * Declares a service that is told when servers are removed or attached, when availability changes
 * and when a single server's config changes, and that reports the state of the servers.
 */
using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.ConfigProviding;

internal interface IConfigChangeListener : IService
{
	void NotifyServerRemoved(Guid serverId);

	void NotifyServerAttached(Guid serverId);

	void NotifyAvailabilityChanged(AvailabilityStatus status);

	void NotifyAboutSingleServerConfigChanged(SingleServerConfig singleServerConfig);

	ServerStates GetServerState();
}
