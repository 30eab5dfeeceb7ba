using System;

namespace Gardalor.ClientServer
{
	/// <summary>A client asks the server for the address of its update server (UpdateServerUrlRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class SAUAddressRequest : ServerRequest
	{
		public SAUAddressRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}
	}
}
