using System;
using Gardalor.Events.Dto;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.VideoAnalyticsServer
{
    /// <summary>
    /// An event as the analytics server hands it on whole: its channel, initiator, category and the raw event
    /// (ArchiveServerEventDtoConverter makes it from a CoreEvent; AnalyticsEventRouter makes a CoreEvent from it again).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class VideoAnalyticsServerEvent : EventDtoBase
    {
        public VideoAnalyticsServerEvent()
            : base(nameof(VideoAnalyticsServerEvent))
        {
        }

        public Guid ChannelId { get; set; }

        public EventCategories EventCategory { get; set; }

        public EventInitiator EventInitiator { get; set; }

        public RawEvent RawEvent { get; set; }
    }
}
