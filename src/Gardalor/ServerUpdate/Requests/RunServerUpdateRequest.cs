using System;
using Gardalor.ClientServer;

namespace Gardalor.ServerUpdate.Requests
{
	/// <summary>A client's request that the server run the update package it has received (RunServerUpdateRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class RunServerUpdateRequest : ServerRequest
	{
		public RunServerUpdateRequest(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}
	}
}
