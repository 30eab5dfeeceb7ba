/*
 * Callbacks for a server being added or removed, an availability status change, and a changed
 * single-server config.
 */
using System;
using Gardalor.Common;
using Gardalor.ConfigProviding;

internal interface IConfigChangeListener
{
    void OnServerRemoved(Guid serverId);
    void OnServerAdded(Guid serverId);
    void OnAvailabilityChanged(AvailabilityStatus status);
    void NotifyAboutSingleServerConfigChanged(SingleServerConfig singleServerConfig);
}
