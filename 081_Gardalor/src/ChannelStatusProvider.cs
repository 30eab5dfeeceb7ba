/*
 * Builds the status list for enabled channels from the single-server config. It asks camera
 * statistics for each channel's connection state and collapses that state into Working or
 * SignalLost.
 */
using Gardalor.ClientServer.DortevikHttpApi;
using Gardalor.ConfigProviding;
using Gardalor.Monitoring;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using System.Linq;

internal class ChannelStatusProvider
{
    private readonly ISingleServerConfigReader _configReader;
    private readonly IRtChannelsProvider _rtChannelsProvider;

    public ChannelStatusProvider(ISingleServerConfigReader configReader, IRtChannelsProvider rtChannelsProvider)
    {
        _configReader = configReader;
        _rtChannelsProvider = rtChannelsProvider;
    }

    public IEnumerable<ChannelStatusInfo> GetChannelStatuses()
    {
        // The config may be unavailable; an empty list is returned in that case.
        var serverConfig = _configReader.TryGetSingleServerConfig();
        var result = new List<ChannelStatusInfo>();
        if (serverConfig == null)
            return result;
        // ChannelNumber is the position among enabled channels, not a configured number: with
        // channels A, disabled B and C, A gets 0 and C gets 1.
        int orderCounter = 0;
        foreach (var channel in serverConfig.Config.ChannelsConfig.SecChannels.Where(c => !c.IsDisabled))
        {
            var cameraStatus = CameraStatisticsBuilder.GetCameraStatistic(channel, null, _rtChannelsProvider).ConnectionStatus;
            // Only Ok and NoSubscribers count as working, and every other connection status is
            // reported as SignalLost.
            var statusValue = cameraStatus == CameraStatus.Ok || cameraStatus == CameraStatus.NoSubscribers ? ChannelStatus.Working : ChannelStatus.SignalLost;
            var channelStatusInfo = new ChannelStatusInfo()
            {
                ChannelId = channel.Id,
                ChannelNumber = orderCounter,
                Status = statusValue
            };
            result.Add(channelStatusInfo);
            orderCounter++;
        }
        return result;
    }
}
