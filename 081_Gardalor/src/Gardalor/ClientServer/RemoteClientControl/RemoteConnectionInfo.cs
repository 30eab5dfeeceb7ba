using System;
using Newtonsoft.Json;

namespace Gardalor.ClientServer.RemoteClientControl
{
	/// <summary>
	/// One user's connection from a client program to a server: the client's id, the user's name (and the name it
	/// is shown under), and, where known, the address the client connects from and the client's type.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class RemoteConnectionInfo
	{
		public RemoteConnectionInfo(Guid clientId, string userName)
		{
			ClientId = clientId;
			UserName = userName;
		}

		[JsonConstructor]
		public RemoteConnectionInfo(string ipAddress, Guid clientId, string userName, ClientType clientType)
			: this(clientId, userName)
		{
			IpAddress = ipAddress;
			ClientType = clientType;
		}

		public Guid ClientId { get; private set; }

		public string UserName { get; private set; }

		public string IpAddress { get; private set; }

		public ClientType ClientType { get; private set; }

		public string DisplayName { get; set; }
	}
}
