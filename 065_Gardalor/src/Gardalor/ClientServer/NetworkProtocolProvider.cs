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
	}
}
