using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A client's request for a channel's live video, passed through this server to the server that holds the channel.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ProxyRequest : ServerRequest
	{
		public ProxyRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo)
			: base(serverUrls, authInfo)
		{
			ChannelId = channelId;
		}
	}
}
