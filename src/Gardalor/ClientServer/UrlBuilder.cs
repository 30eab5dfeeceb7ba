using Gardalor.Network;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Builds a server's address for a protocol. A workstation's P2P side answers on the server's default port.
	/// </summary>
	public static class UrlBuilder
	{
		public const int DefaultLocalWorkStationPort = 8080;

		public static string BuildUrl(string host, int port, NetworkProtocol protocol)
		{
			return $"{protocol.ToString().ToLowerInvariant()}://{host}:{port}";
		}

		/// <summary>This machine's own server on the given port (the loopback address).</summary>
		public static string Localhost(int port)
		{
			return BuildUrl("127.0.0.1", port, NetworkProtocol.Http);
		}
	}
}
