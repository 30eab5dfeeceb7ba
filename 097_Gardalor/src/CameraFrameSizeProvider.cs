/*
 * Resolves the frame size of a video stream from the server's per-channel stream info. It matches
 * the stream's SourceId against ChannelId and falls back to 1920x1080 when no channel matches or
 * the reported size is empty. Stream info is fetched on every call, so the result follows the
 * server's latest data. The constructor rejects a null service.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.IpDevices;
using System;
using System.Linq;

/// <summary>
/// Provider размеров кадра видео потоков.
/// </summary>
internal class CameraFrameSizeProvider : IFrameSizeProvider
{
    /// <summary>
    /// Информация о потоках от сервера.
    /// </summary>
    private readonly CameraStreamsInfo2 _cameraStreamsInfoService;

    /// <summary>
    /// Конструктор.
    /// </summary>
    public CameraFrameSizeProvider(CameraStreamsInfo2 cameraStreamsInfoService)
    {
        if (cameraStreamsInfoService == null)
        {
            throw new ArgumentNullException(nameof(cameraStreamsInfoService));
        }

        _cameraStreamsInfoService = cameraStreamsInfoService;
    }

    public FrameSize GetFrameSize(StreamDescriptor stream)
    {
        // Only the first matching channel is used, so any later duplicates are ignored.
        var streamsInfo = _cameraStreamsInfoService.GetStreams().FirstOrDefault(
            info => info.ChannelId == stream.SourceId);

        if (streamsInfo == null)
        {
            return DefaultFrameSize;
        }

        // A Primary stream is looked up by the Secondary channel size, and every other stream type
        // by Primary.
        var channelStreamType = stream.StreamType == StreamTypes.Primary
            ? ChannelStreamTypes.Secondary
            : ChannelStreamTypes.Primary;

        var size = streamsInfo.GetStreamSize(channelStreamType).Size;

        if (size.IsEmpty())
        {
            return DefaultFrameSize;
        }

        return size;
    }

    /// <summary>
    /// Shared fallback returned for unknown channels and empty sizes.
    /// </summary>
    public static readonly FrameSize DefaultFrameSize = new FrameSize(1920, 1080);
}
