/*
 * Adds a client connection for a user under a server, reporting success as a boolean, and syncs a
 * server's list of remote connections.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;

internal interface IRemoteClientRegistry2 : IService
{
    Task<bool> TryAddClientConnectionAsync(Guid serverId, Guid clientId, User user);

    Task SyncRemoteConnections(Guid serverId, List<RemoteConnectionInfo> connections);
}
