using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// An event as the core passes it on and archives it: the raw event, its channel (or the system), who raised it
    /// and its category. Events sort by their time; one without a raw event sorts first.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public sealed class CoreEvent : IArchiveEventWithInitiator, IComparable
    {
        /// <summary>The channel id that system events (those of no channel) are filed under.</summary>
        public static readonly Guid SystemEventId = Guid.Empty;

        CoreEvent(Guid channelId, RawEvent rawEvent, EventInitiator initiator, EventCategories categories)
        {
            ChannelId = channelId;
            RawEvent = rawEvent;
            EventInitiator = initiator;
            EventCategory = categories;
        }

        public Guid ChannelId { get; private set; }

        public RawEvent RawEvent { get; private set; }

        public EventInitiator EventInitiator { get; private set; }

        public EventCategories EventCategory { get; private set; }

        /// <summary>The state of the event's channel when its live channel passed the event on (none for others).</summary>
        public ChannelState ChannelState { get; set; }

        public static CoreEvent CreateSystemEvent(RawEvent rawEvent, EventInitiator initiator, EventCategories categories = EventCategories.None)
        {
            return new CoreEvent(SystemEventId, rawEvent, initiator, categories);
        }

        public static CoreEvent CreateChannelEvent(Guid channelId, RawEvent rawEvent, EventInitiator initiator, EventCategories categories = EventCategories.None)
        {
            return new CoreEvent(channelId, rawEvent, initiator, categories);
        }

        public int CompareTo(object obj)
        {
            IArchiveEvent other = (IArchiveEvent)obj;
            if (RawEvent == null)
                return other.RawEvent == null ? 0 : -1;
            if (other.RawEvent == null)
                return 1;
            return RawEvent.EventTime.CompareTo(other.RawEvent.EventTime);
        }
    }
}
