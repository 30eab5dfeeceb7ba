using System;
using Gardalor.Network;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// What a client started with: the server it connected to (ip, port, protocol), the user's credentials and
	/// the session the server opened for it. NetworkProtocolProvider keeps the current one.
	/// </summary>
	public class ClientInitArgs
	{
		private readonly NetworkProtocol _protocol;
		private readonly AuthInfo _authInfo;

		public ClientInitArgs(string serverIp, int serverPort, NetworkProtocol protocol, AuthInfo authInfo, Guid userSessionId)
		{
			ServerIp = serverIp;
			ServerPort = serverPort;
			_protocol = protocol;
			_authInfo = authInfo;
			UserSessionId = userSessionId;
		}

		public string ServerIp { get; private set; }

		public int ServerPort { get; private set; }

		public Guid UserSessionId { get; private set; }

		public NetworkProtocol GetProtocol()
		{
			return _protocol;
		}

		public string GetServerBaseUrl()
		{
			return string.Format("{0}://{1}:{2}", _protocol == NetworkProtocol.Https ? "https" : "http", ServerIp, ServerPort);
		}

		public string GetServerUrl()
		{
			return GetServerBaseUrl();
		}

		public AuthInfo GetAuthInfo()
		{
			return _authInfo;
		}

		public AuthInfo GetUserCredentials()
		{
			return _authInfo;
		}
	}
}
