/*
 * Builds a REST status snapshot for one channel. It takes the archive reader from the video server
 * provider and passes it, with the channel and the real-time channels provider, to
 * CameraStatisticsBuilder. The resulting statistic is then reshaped into a RestChannelStatus with
 * a per-stream status list and separate main and alternative receive rates.
 */
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class ChannelsStatusProvider
{
    private readonly IVideoServerProvider _videoServerProvider;
    private readonly IRtChannelsProvider _rtChannelsProvider;

    public ChannelsStatusProvider(IVideoServerProvider videoServerProvider, IRtChannelsProvider rtChannelsProvider)
    {
        _videoServerProvider = videoServerProvider;
        _rtChannelsProvider = rtChannelsProvider;
    }

    /// <summary>
    /// Reads the archive reader fresh from the provider on every call instead of holding it in a
    /// field.
    /// </summary>
    public Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelStatus ToRestChannelsStatus(SecChannel secChannel)
    {
        ArchiveReader videoServer = _videoServerProvider.ArchiveReader;

        var cameraStatistic = CameraStatisticsBuilder.GetCameraStatistic(secChannel, videoServer, _rtChannelsProvider);
        // Select is deferred, so the stream statuses are produced only when StreamsStatuses is
        // enumerated, and again on each enumeration.
        var restStreamStatuses = cameraStatistic.StreamsStatuses.Select(
            keyValuePair =>
            new StreamStatus2
                {
                    StreamType = keyValuePair.Key,
                    IsEnabled = keyValuePair.Value.IsEnabled,
                    Mbps = keyValuePair.Value.VideoMbps
                });
        return new Gardalor.ClientServer.Rest.Channels.JsonObjects.RestChannelStatus
            {
                Id = cameraStatistic.Id,
                Name = cameraStatistic.Name,
                AltEnabled = cameraStatistic.AltEnabled,
                ReceiveVideoMbps = cameraStatistic.StreamsStatuses[StreamTypes.ST_MAIN].VideoMbps,
                ReceiveAltVideoMbps = cameraStatistic.StreamsStatuses[StreamTypes.ST_ALTERNATIVE].VideoMbps,
                StreamsStatuses = restStreamStatuses,
                WriteVideoMbps = cameraStatistic.WriteVideoMbps,
                Status = cameraStatistic.Status
            };
    }
}
