using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// Asks a server whether it is up (ServerIsAvailableRequestProcessor answers with one ServerIsAvailableInfo);
	/// the servers watching it for reservation send it. Needs no sign-in.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerIsAvailableRequest : ServerRequest
	{
		public ServerIsAvailableRequest(ServerUrls serverUrls) :
			base(serverUrls, null)
		{
		}
	}

	/// <summary>
	/// A server's answer to ServerIsAvailableRequest: who answered, whether it is active, whether it is applying a
	/// single-server configuration and whether saving frames has failed.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ServerIsAvailableInfo
	{
		public Guid ServerId { get; set; }

		public bool IsActive { get; set; }

		public bool IsApplyingSingleServerConfig { get; set; }

		public bool IsErrorInFramesSaving { get; set; }
	}
}
