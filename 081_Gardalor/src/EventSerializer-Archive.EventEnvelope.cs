// The event bundle EventJsonSerializer, HttpEventDataExtractor and the archive-events processors use.
using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Immutable bundle of everything the JSON serializer needs for one event.
/// </summary>
public sealed class EventEnvelope
{
    private readonly Guid _channelId;
    private readonly Guid? _overriddenEventId;

    public EventEnvelope(RawEvent rawEvent, Guid channelId, EventCategories eventCategories,
        Guid? overriddenEventId, EventDescription eventDescription)
    {
        RawEvent = rawEvent;
        _channelId = channelId;
        EventCategories = eventCategories;
        _overriddenEventId = overriddenEventId;
        EventDescription = eventDescription;
    }

    public RawEvent RawEvent { get; }
    public Guid ChannelId => _channelId;
    public EventCategories EventCategories { get; }
    public Guid? OverriddenEventId => _overriddenEventId;

    public EventDescription EventDescription { get; }
}
