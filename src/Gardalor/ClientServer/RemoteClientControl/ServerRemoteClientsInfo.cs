using System;
using System.Collections.Generic;

namespace Gardalor.ClientServer.RemoteClientControl
{
	/// <summary>
	/// The remote clients connected to one server, as that server reports them to the configuration store.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerRemoteClientsInfo
	{
		public ServerRemoteClientsInfo(Guid serverId)
		{
			ServerId = serverId;
		}

		[Newtonsoft.Json.JsonConstructor]
		public ServerRemoteClientsInfo(Guid serverId, List<RemoteClientInfo> remoteClientsInfo)
			: this(serverId)
		{
			RemoteClientsInfo = remoteClientsInfo;
		}

		public Guid ServerId { get; set; }

		/// <summary>The server's connected clients' monitors.</summary>
		public List<RemoteClientInfo> RemoteClientsInfo { get; private set; }
	}

	/// <summary>
	/// The remote clients of every server of the system.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SystemRemoteClientsInfo
	{
		public SystemRemoteClientsInfo(List<ServerRemoteClientsInfo> servers)
		{
			Servers = servers;
		}

		public List<ServerRemoteClientsInfo> Servers { get; }

		/// <summary>The connected clients' monitors the server with the id reported (none when it reported none).</summary>
		public IEnumerable<RemoteClientInfo> GetAllRemoteClientsInfo(Guid serverId)
		{
			foreach (var server in Servers)
				if (server.ServerId == serverId && server.RemoteClientsInfo != null)
					foreach (var client in server.RemoteClientsInfo)
						yield return client;
		}
	}
}
