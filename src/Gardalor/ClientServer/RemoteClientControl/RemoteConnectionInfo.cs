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

		/// <summary>A client's monitor as its info channel knows it (the connected clients' report).</summary>
		public RemoteConnectionInfo(string ipAddress, string computerName, string userName, AuthInfo authInfo, Guid clientId, Guid monitorId)
			: this(clientId, userName)
		{
			IpAddress = ipAddress;
			ComputerName = computerName;
			AuthInfo = authInfo;
			MonitorId = monitorId;
		}

		public Guid ClientId { get; private set; }

		public string UserName { get; private set; }

		public string IpAddress { get; private set; }

		public ClientType ClientType { get; private set; }

		public string DisplayName { get; set; }

		[JsonProperty]
		public string ComputerName { get; private set; }

		[JsonProperty]
		public Guid MonitorId { get; private set; }

		/// <summary>The user's credentials: the server that reports the client reads the user's rights with them.</summary>
		[JsonIgnore]
		public AuthInfo AuthInfo { get; private set; }
	}
}
