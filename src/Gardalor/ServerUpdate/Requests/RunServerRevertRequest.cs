using System;
using Gardalor.ClientServer;

namespace Gardalor.ServerUpdate.Requests
{
	/// <summary>A client's request that the server go back to the version it ran before the last update (RunServerRevertRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class RunServerRevertRequest : ServerRequest
	{
		public RunServerRevertRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}
	}
}
