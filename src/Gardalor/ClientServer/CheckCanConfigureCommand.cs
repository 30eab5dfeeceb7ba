using System;

namespace Gardalor.ClientServer
{
	/// <summary>A client asks whether its user may configure the server (CheckCanConfigureRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class CheckCanConfigureCommand : CommandRequest
	{
		public CheckCanConfigureCommand(string serverUrl, AuthInfo authInfo)
			: base(serverUrl, authInfo)
		{
		}
	}
}
