using System;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.VideoAnalyticsServer
{
    /// <summary>The channel's analysis on a video-analytics server started: its pipe is connected and subscribed.</summary>
    [Serializable]
    [GardalorSerializable]
    public class VideoAnalyticsServerConnectedEvent : RawEvent
    {
        public VideoAnalyticsServerConnectedEvent(Guid channelId)
        {
            ChannelId = channelId;
        }

        public Guid ChannelId { get; private set; }
    }

    /// <summary>The channel's analysis on a video-analytics server was stopped.</summary>
    [Serializable]
    [GardalorSerializable]
    public class VideoAnalyticsServerDisconnectedEvent : RawEvent
    {
    }

    /// <summary>The channel's video-analytics server has not answered for long: its pipe keeps reconnecting.</summary>
    [Serializable]
    [GardalorSerializable]
    public class VideoAnalyticsServerConnectionLostEvent : RawEvent
    {
        public VideoAnalyticsServerConnectionLostEvent(Guid channelId)
        {
            ChannelId = channelId;
        }

        public Guid ChannelId { get; private set; }
    }
}
