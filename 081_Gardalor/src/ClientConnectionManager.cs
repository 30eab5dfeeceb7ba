/*
 * Tracks which clients each user has on which server and enforces the per-user connection limit
 * from the user's group, on top of a RemoteConnectionRegistry the class creates for itself. Each
 * public method takes the same syncRoot lock before it touches the registry, so a limit check and
 * the add that follows it cannot interleave with another call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using Common;
using Common.Extensions;

internal class ClientConnectionManager : IService, IRemoteClientRegistry
{
    private readonly IRemoteConnectionsStore _userClientInfoManager;
    private readonly object syncRoot = new object();

    public ClientConnectionManager()
    {
        _userClientInfoManager = new RemoteConnectionRegistry();
    }

    public void DisconnectClient(Guid clientId)
    {
        lock (syncRoot)
        {
            _userClientInfoManager.ClearConnections(clientId);
        }
    }

    public void DisconnectClients(List<RemoteConnectionInfo> foundInfos, Guid serverId)
    {
        lock (syncRoot)
        {
            foreach (var connectionInfo in foundInfos)
            {
                _userClientInfoManager.RemoveClientFromServer(
                    connectionInfo.UserName,
                    connectionInfo.ClientId,
                    serverId);
            }
        }
    }

    public bool TryAddClientConnection(User user, Guid clientId, Guid serverId)
    {
        lock (syncRoot)
        {
            // GetCameraIds returns the client ids already registered for this user name, and the
            // limit is counted against that list.
            var clientList = _userClientInfoManager.GetCameraIds(user.Name);
            // A client id that is already listed is registered for this server again without
            // checking the limit, so reconnecting an existing client is not refused.
            if (clientList.Contains(clientId))
            {
                _userClientInfoManager.AddClient(
                    user.Name,
                    clientId,
                    serverId);
                return true;
            }
            // Example: with a limit of 3 and three other client ids listed, a new fourth id
            // returns false and nothing is added; a limit of 0 refuses any client id not already
            // listed.
            if (clientList.Count >= user.Group.LimitOfClientConnectionsPerUser)
            {
                return false;
            }
            _userClientInfoManager.AddClient(
                user.Name,
                clientId,
                serverId);
            return true;
        }
    }

    public void ReplaceConnections(Guid clientId, List<RemoteConnectionInfo> connections)
    {
        lock (syncRoot)
        {
            _userClientInfoManager.SetConnections(clientId, connections);
        }
    }
}
