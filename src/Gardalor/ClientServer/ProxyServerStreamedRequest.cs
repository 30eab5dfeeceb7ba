using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A streamed request that this server passes on to the server holding the channel (SubRequest: the client's own
	/// request).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ProxyServerStreamedRequest : ServerRequest
	{
		public ProxyServerStreamedRequest(ServerUrls serverUrls, Guid channelId, AuthInfo authInfo, ServerRequest subRequest)
			: base(serverUrls, authInfo)
		{
			ChannelId = channelId;
			SubRequest = subRequest;
		}

		public ServerRequest SubRequest { get; private set; }
	}
}
