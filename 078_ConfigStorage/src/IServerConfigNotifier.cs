/*
 * Declares a service that announces server removal and attachment, availability status, and
 * changes to one server's configuration.
 */
using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.ConfigProviding;

internal interface IServerConfigNotifier : IService
{
    void ServerRemoved(Guid serverId);
    void ServerAttached(Guid serverId);
    void ReportAvailability(AvailabilityStatus availabilityStatus);

    void NotifyAboutSingleServerConfigChanged(SingleServerConfig singleServerConfig);
}
