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

		public Guid ServerId { get; set; }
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
	}
}
