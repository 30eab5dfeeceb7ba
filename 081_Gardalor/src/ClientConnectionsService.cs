/*
 * Keeps two views of remote client connections: a registry of each user's clients per server, and
 * an in-memory map from client id to one RemoteConnectionInfo per user.
 * AddOrUpdateClientConnection writes the registry, gives the ExpiredConnectionCleaner the client's
 * user name, and then creates or rebuilds that client's map entries under _syncRoot. When the
 * cleaner raises ExpiredConnectionsRemoved, OnModuleUpdated removes the matching records from both
 * views and passes the same list on through RemoteConnectionsWasDisconnected. The registry calls
 * in AddOrUpdateClientConnection, GetClientIds and NotifyClientLogoutAuto run without taking
 * _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal class ClientConnectionsService : IService, ConnectedClientsInfoStorage
{
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IRemoteConnectionsStore _userClientInfoManager;
    private readonly ExpiredConnectionCleaner _userClientInfoNotifier;

    /// <summary>
    /// Each list holds at most one record per user name, because a record is added only when no
    /// other record has that name and a rebuild keeps the names. OnModuleUpdated removes a key once
    /// its list becomes empty.
    /// </summary>
    private readonly Dictionary<Guid, List<RemoteConnectionInfo>> _connectionsByClientId =
        new Dictionary<Guid, List<RemoteConnectionInfo>>();

    private readonly object _syncRoot = new object();

    public ClientConnectionsService(ISingleServerConfigReader singleServerConfigReader)
    {
        _singleServerConfigReader = singleServerConfigReader;
        _userClientInfoManager = new RemoteConnectionRegistry();
        _userClientInfoNotifier = new ExpiredConnectionCleaner();
        // With this subscription, expiry reported by the cleaner is what removes connections from
        // the map and the registry.
        _userClientInfoNotifier.ExpiredConnectionsRemoved += OnModuleUpdated;
    }

    private void OnModuleUpdated(List<RemoteConnectionInfo> remoteConnectionInfos)
    {
        // The server id is read once, before the lock, and is used for every registry removal in
        // this batch.
        var serverId = _singleServerConfigReader.TryGetServerId();
        lock (_syncRoot)
        {
            foreach (var remoteConnectionInfo in remoteConnectionInfos)
            {
                var clientId = remoteConnectionInfo.ClientId;
                // Entries for unknown clients or users are skipped, but the whole input list is
                // still passed to subscribers at the end.
                if (!_connectionsByClientId.ContainsKey(clientId)) { continue; }
                var userName = remoteConnectionInfo.UserName;
                var connectionInfo = _connectionsByClientId[clientId]
                    .FirstOrDefault(user => user.UserName == userName);
                if (connectionInfo == null) { continue; }
                _connectionsByClientId[clientId].Remove(connectionInfo);
                _userClientInfoManager.RemoveClientFromServer(userName, clientId, serverId);
                // Dropping the empty list keeps empty keys out of the map, so GetAllConnections
                // and the checks below only see clients that still have a record.
                if (_connectionsByClientId[clientId].Count == 0)
                {
                    _connectionsByClientId.Remove(clientId);
                }
            }
        }
        // The event is raised after the lock is released and receives the original list, including
        // any entries that were skipped.
        RemoteConnectionsWasDisconnected?.Invoke(remoteConnectionInfos);
    }

    public event Action<List<RemoteConnectionInfo>> RemoteConnectionsWasDisconnected;

    public List<Guid> GetClientIds(string userName)
    {
        return _userClientInfoManager.GetCameraIds(userName);
    }

    public void AddOrUpdateClientConnection(ClientConnection clientData, User user)
    {
        var curServerId = _singleServerConfigReader.TryGetServerId();
        var clientId = clientData.ClientId;
        var userName = user.Name;
        _userClientInfoManager.AddClient(userName, clientId, curServerId);
        _userClientInfoNotifier.UpdateClientName(clientId, userName);
        AddOrUpdateConnectionsInfoIfNeed(clientData, clientId, user);
    }

    public void RegisterClientUser(Guid clientId, string userName)
    {
        _userClientInfoNotifier.UpdateClientName(clientId, userName);
    }

    public List<RemoteConnectionInfo> GetAllConnections()
    {
        lock (_syncRoot)
        {
            // Returns a new flattened list, but the RemoteConnectionInfo objects in it are the
            // same ones held in the map.
            return _connectionsByClientId.SelectMany(kvp => kvp.Value).ToList();
        }
    }

    public void NotifyClientLogoutAuto(List<string> clientIds)
    {
        var serverId = _singleServerConfigReader.TryGetServerId();
        _userClientInfoManager.RemoveClients(clientIds, serverId);
    }

    private void AddOrUpdateConnectionsInfoIfNeed(
        ClientConnection clientData,
        Guid clientId,
        User user)
    {
        var userName = user.Name;
        lock (_syncRoot)
        {
            if (!_connectionsByClientId.ContainsKey(clientId))
            {
                _connectionsByClientId[clientId] = new List<RemoteConnectionInfo>();
            }
            // An existing record for this user is left as it is here; its address and type change
            // only through ChangeClientIpAndType.
            if (_connectionsByClientId[clientId].All(c => c.UserName != userName))
            {
                var remoteConnectionInfo = new RemoteConnectionInfo(
                    clientData.FromHost,
                    clientId,
                    userName,
                    clientData.ClientType)
                {
                    DisplayName = user.DisplayName
                };
                _connectionsByClientId[clientId].Add(remoteConnectionInfo);
            }
            // Both checks run after the add above, so the list has at least one record and both
            // compare against its first record. For a new client, the new record stores FromHost
            // alone while the checks use the formatted host and port, so if those strings differ
            // and the type matches, the list is rebuilt with the formatted address.
            var isNewClientType = IsNewClientType(clientId, clientData);
            var isClientConvertedToDevClientForce =
                IsClientConvertedToDevClientForce(clientId, clientData);
            if (isNewClientType || isClientConvertedToDevClientForce)
            {
                ChangeClientIpAndType(clientId, clientData);
            }
        }
    }

    /// <summary>
    /// Replaces the list with new records that carry the formatted address and the new type and
    /// keep each user and display name. Lists returned earlier by GetAllConnections therefore keep
    /// the old values. The only caller is AddOrUpdateConnectionsInfoIfNeed, which holds _syncRoot.
    /// </summary>
    private void ChangeClientIpAndType(Guid clientId, ClientConnection clientData)
    {
        if (!_connectionsByClientId.ContainsKey(clientId)
            || !_connectionsByClientId[clientId].Any())
        {
            return;
        }

        var connections = _connectionsByClientId[clientId];
        var ipAddress = AddressFormatter.Format(clientData.FromHost, clientData.FromPort);
        var clientType = clientData.ClientType;
        var copy = connections.Select(
            c => new RemoteConnectionInfo(ipAddress, clientId, c.UserName, clientType) { DisplayName = c.DisplayName }).ToList();
        _connectionsByClientId[clientId] = copy;
    }

    /// <summary>
    /// Returns true when the first record has the same client type as the incoming data but a
    /// different formatted address.
    /// </summary>
    private bool IsNewClientType(Guid clientId, ClientConnection clientData)
    {
        if (!_connectionsByClientId.ContainsKey(clientId)
            || !_connectionsByClientId[clientId].Any())
        {
            return true;
        }

        var connection = _connectionsByClientId[clientId].First();
        var fromHost = AddressFormatter.Format(clientData.FromHost, clientData.FromPort);
        var oldClientType = connection.ClientType == clientData.ClientType;
        var oldIp = !connection.IpAddress.Equals(fromHost);
        return oldClientType && oldIp;
    }

    /// <summary>
    /// Returns true only when the first record is ClientAdmin and the incoming type is any other
    /// type; a change in the other direction does not trigger a rebuild here.
    /// </summary>
    private bool IsClientConvertedToDevClientForce(Guid clientId, ClientConnection clientData)
    {
        if (!_connectionsByClientId.ContainsKey(clientId)
            || !_connectionsByClientId[clientId].Any())
        {
            return true;
        }

        var connection = _connectionsByClientId[clientId].First();
        var newClientData = clientData.ClientType != ClientType.ClientAdmin;
        return connection.ClientType == ClientType.ClientAdmin && newClientData;
    }
}
