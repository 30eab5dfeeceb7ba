using System;
using Gardalor.Network;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Where a server is reached: its HTTP and P2P addresses inside its network and from outside. StorageInfo keeps
	/// the store's location so; a client picks the address of the protocol it talks (GetServerUrl).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerLocation
	{
		private readonly string _httpUrl;
		private readonly string _p2pUrl;
		private readonly string _httpExternalUrl;
		private readonly string _p2pExternalUrl;

		public ServerLocation(string httpUrl, string httpExternalUrl)
			: this(httpUrl, null, httpExternalUrl, null)
		{
		}

		public ServerLocation(string httpUrl, string p2pUrl, string httpExternalUrl, string p2pExternalUrl)
		{
			_httpUrl = httpUrl;
			_p2pUrl = p2pUrl;
			_httpExternalUrl = httpExternalUrl;
			_p2pExternalUrl = p2pExternalUrl;
		}

		public string HttpUrl => _httpUrl;

		public string HttpExternalUrl => _httpExternalUrl;

		public string GetServerUrl(NetworkProtocol protocol)
		{
			return protocol == NetworkProtocol.P2P ? _p2pUrl : _httpUrl;
		}

		public string GetExternalServerUrl(NetworkProtocol protocol)
		{
			return protocol == NetworkProtocol.P2P ? _p2pExternalUrl : _httpExternalUrl;
		}
	}
}
