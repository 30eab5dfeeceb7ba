using System;

namespace Gardalor.ClientServer
{
	/// <summary>A client asks which common configuration the server holds, before logging in (ServerConfigurationInfoRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerConfigurationInfoRequest : ServerRequest
	{
		public ServerConfigurationInfoRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}
	}
}
