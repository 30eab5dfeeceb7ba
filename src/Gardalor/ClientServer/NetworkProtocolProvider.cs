using Gardalor.Network;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The protocol this program talks to other servers in. A server reaches another server (such as the
	/// configuration store) at its HTTP address: the P2P addresses are the workstations' way in.
	/// </summary>
	public static class NetworkProtocolProvider
	{
		public static NetworkProtocol GetNetworkProtocol()
		{
			return NetworkProtocol.Http;
		}

		private static ClientInitArgs _clientInitArgs;

		/// <summary>The user signed in on this client; null until sign-in.</summary>
		public static Gardalor.Config.User CurrentUser { get; set; }

		/// <summary>What the client started with; null until the client has connected.</summary>
		public static ClientInitArgs GetClientInitArgs()
		{
			return _clientInitArgs;
		}

		public static void SetClientInitArgs(ClientInitArgs clientInitArgs)
		{
			_clientInitArgs = clientInitArgs;
		}
	}
}
