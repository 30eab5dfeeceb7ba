/*
 * Stores remote client connections: which clients a login has on which server, the connection list
 * of each client, and the camera ids of each login. Entries are added, removed per server or in
 * bulk, replaced, or cleared.
 */
using System;
using System.Collections.Generic;
using Gardalor.ClientServer.RemoteClientControl;

internal interface IRemoteConnectionsStore
{
  List<Guid> GetCameraIds(string login);

  List<RemoteConnectionInfo> GetConnections(Guid clientId);

  void AddClient(string login, Guid clientId, Guid serverId);

  void RemoveClientFromServer(string login, Guid clientId, Guid serverId);

  void RemoveClients(List<string> logins, Guid serverId);

  void SetConnections(Guid clientId, IEnumerable<RemoteConnectionInfo> connections);

  void ClearConnections(Guid clientId);
}
