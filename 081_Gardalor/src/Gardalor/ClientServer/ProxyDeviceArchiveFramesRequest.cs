using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A client's request for the frames of a channel's archive kept on the device (the camera's own storage).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ProxyDeviceArchiveFramesRequest : ServerRequest
	{
		public ProxyDeviceArchiveFramesRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo)
			: base(serverUrls, authInfo)
		{
			ChannelId = channelId;
		}
	}
}
