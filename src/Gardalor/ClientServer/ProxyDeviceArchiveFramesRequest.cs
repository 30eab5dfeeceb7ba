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

		/// <summary>Where the device's playback starts, how the fragment there is looked for, its direction and speed.</summary>
		public DateTime StartTime { get; set; }

		public Gardalor.RealTimeFrameProviding.DvrSearchMode DvrSearchMode { get; set; }

		public bool? Forward { get; set; }

		public double Speed { get; set; } = 1;
	}
}
