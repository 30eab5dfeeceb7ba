using System.Collections.Generic;
using System.Linq;
using Gardalor;

/// <summary>
/// The cameras' streams as the server's live channels see them (the decoder factory's frame sizes): one entry per live
/// channel the server has published (ConfigBridge.RtChannelsProvider, set when the server host is built), none before
/// that or in a process without live channels.
/// </summary>
internal class LiveCameraStreamsSource : ICameraStreamsSource
{
	public IEnumerable<CameraStreamsInfo> GetCameraStreams()
	{
		var channels = ConfigBridge.RtChannelsProvider;
		if (channels == null)
			return Enumerable.Empty<CameraStreamsInfo>();
		return channels.GetAllRealTimeCameraChannels().Select(channel => new CameraStreamsInfo(channel.ChannelId, channel.GetStreamsStatistics())).ToList();
	}
}
