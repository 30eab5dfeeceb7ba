/*
 * Keeps a lock-guarded in-memory index from user name to server id to a set of client ids.
 * AddClient and SetConnections fill it, and the Remove and Clear methods prune it. The two queries
 * return new lists built while the lock is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.RemoteClientControl;

class RemoteConnectionRegistry : IRemoteConnectionsStore
{
	private readonly Dictionary<string, Dictionary<Guid, HashSet<Guid>>> _connections =
		new Dictionary<string, Dictionary<Guid, HashSet<Guid>>>();

	private readonly object _syncLock = new object();

	public List<Guid> GetCameraIds(string userName)
	{
		lock (_syncLock)
		{
			if (!_connections.ContainsKey(userName))
			{
				return new List<Guid>();
			}
			// Merges the user's sets across all servers and drops duplicates, so a client id added
			// under two servers appears once.
			return _connections[userName]
				.Select(serverClientConnections => serverClientConnections.Value)
				.SelectMany(clientId => clientId)
				.Distinct()
				.ToList();
		}
	}

	public List<RemoteConnectionInfo> GetConnections(Guid serverId)
	{
		lock (_syncLock)
		{
			var result = new List<RemoteConnectionInfo>();
			foreach (var userConnections in _connections)
			{
				var userName = userConnections.Key;
				var serversConnections = userConnections.Value;
				if (!serversConnections.ContainsKey(serverId))
				{
					continue;
				}
				// Users without this server are skipped, so an unknown server id gives an empty
				// list.
				var userResult = serversConnections[serverId].Select(clientId => new RemoteConnectionInfo(clientId, userName));
				result.AddRange(userResult);
			}
			return result;
		}
	}

	/// <summary>
	/// Missing levels are created as needed, and the HashSet ignores a second add of the same
	/// client id.
	/// </summary>
	public void AddClient(string userName, Guid clientId, Guid serverId)
	{
		lock (_syncLock)
		{
			if (!_connections.ContainsKey(userName))
			{
				_connections[userName] = new Dictionary<Guid, HashSet<Guid>>();
			}
			if (!_connections[userName].ContainsKey(serverId))
			{
				_connections[userName][serverId] = new HashSet<Guid>();
			}
			_connections[userName][serverId].Add(clientId);
		}
	}

	public void RemoveClientFromServer(string userName, Guid clientId, Guid serverId)
	{
		lock (_syncLock)
		{
			if (!_connections.ContainsKey(userName))
			{
				return;
			}
			if (!_connections[userName].ContainsKey(serverId))
			{
				return;
			}
			_connections[userName][serverId].Remove(clientId);

			// Emptied levels are pruned from the bottom up, so a user's last removal deletes the
			// user entry.
			if (_connections[userName][serverId].Count == 0)
			{
				_connections[userName].Remove(serverId);
			}
			if (_connections[userName].Count == 0)
			{
				_connections.Remove(userName);
			}
		}
	}

	public void RemoveClients(List<string> userNames, Guid clientId)
	{
		lock (_syncLock)
		{
			foreach (var userName in userNames)
			{
				if (!_connections.ContainsKey(userName))
				{
					continue;
				}
				if (!_connections[userName].ContainsKey(clientId))
				{
					continue;
				}
				_connections[userName].Remove(clientId);

				if (_connections[userName].Count == 0)
				{
					_connections.Remove(userName);
				}
			}
		}
	}

	public void ClearConnections(Guid serverId)
	{
		lock (_syncLock)
		{
			// Only the server level is removed, so a user with no other servers keeps an empty
			// entry that GetCameraIds reports as an empty list.
			foreach (var connections in _connections.Values)
			{
				connections.Remove(serverId);
			}
		}
	}

	public void SetConnections(Guid serverId, IEnumerable<RemoteConnectionInfo> connections)
	{
		lock (_syncLock)
		{
			foreach (var connection in connections)
			{
				// AddClient takes the same lock again, which works because C# locks are reentrant
				// for the owning thread. Existing entries for the server stay in place.
				AddClient(connection.UserName, connection.ClientId, serverId);
			}
		}
	}
}
