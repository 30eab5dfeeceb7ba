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

		/// <summary>The channel's video is asked for (else its sound).</summary>
		public bool IsVideo { get; set; }

		/// <summary>Which of the channel's streams.</summary>
		/// <summary>The receiver whose video and sound requests go together (its sound goes while its video is not taken).</summary>
		public Guid RequesterId { get; set; }

		public StreamTypes StreamType { get; set; }
	}
}
