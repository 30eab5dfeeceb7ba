using System;

namespace Gardalor.Monitoring
{
	/// <summary>A client connected to the server, as the monitoring answer lists it: its address, name, id and type.</summary>
	public class ConnectedClientInfo
	{
		public ConnectedClientInfo(string ipAddress, string displayName, Guid clientId, ClientType clientType)
		{
			IpAddress = ipAddress;
			DisplayName = displayName;
			ClientId = clientId;
			ClientType = clientType;
		}

		public string IpAddress { get; private set; }

		public string DisplayName { get; private set; }

		public Guid ClientId { get; private set; }

		public ClientType ClientType { get; private set; }
	}
}
