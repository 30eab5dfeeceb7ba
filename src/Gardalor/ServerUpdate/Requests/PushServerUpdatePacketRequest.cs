using System;
using Gardalor.ClientServer;

namespace Gardalor.ServerUpdate.Requests
{
	/// <summary>One packet of a server update package pushed to the server (PushServerUpdatePacketRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class PushServerUpdatePacketRequest : PushFileRequest
	{
		public PushServerUpdatePacketRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}
	}
}
