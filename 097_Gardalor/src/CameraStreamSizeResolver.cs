/*
 * Resolves a frame size for a channel stream from the camera streams source. It falls back to
 * 1920x1080 when the channel has no stream info or when the matching stream reports an empty size.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.IpDevices;
using Gardalor.Config;
using System.Linq;
class CameraStreamSizeResolver : IFrameSizeProvider
{
    private readonly ICameraStreamsSource streamsSource;
    public static readonly Int32Size DefaultSize = new Int32Size(1920, 1080);
    public CameraStreamSizeResolver(ICameraStreamsSource source)
    {
        if (source == null) throw new ArgumentNullException("cameraStreamsInfoService");
        streamsSource = source;
    }
    public Int32Size GetFrameSize(ChannelStreamKey channel)
    {
        // The full stream list is fetched on every call, and only the first entry with a matching
        // ChannelId is used.
        CameraStreamsInfo streamsInfo = streamsSource.GetCameraStreams().FirstOrDefault(info =>
        info.ChannelId == channel.ChannelId);
        if (streamsInfo == null) return DefaultSize;
        // The key's stream type is converted to the video channel stream type before the size
        // lookup.
        ChannelStreamTypes streamType = channel.StreamType.ToVideoChannelStreamType();
        Int32Size size = streamsInfo.GetStreamSize(streamType).Size;
        if (size.IsEmpty) return DefaultSize;
        return size;
    }
}
