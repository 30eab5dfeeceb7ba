/*
 * Declares asynchronous registration of a server's remote connections and a try-add of one client
 * connection for a user.
 */
using Gardalor;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal interface IRemoteConnectionRegistry : IService
{
    Task<bool> TryAddClientConnectionAsync(Guid serverId, Guid clientId, User user);

    Task RegisterConnections(Guid serverId, List<RemoteConnectionInfo> connections);
}
