/*
 * Holds the inputs for serializing one event: the raw event, channel id, categories, an optional
 * overriding event id and the event description. Every value is assigned once in the constructor
 * and cannot change afterwards, because each property either has a private setter or reads a
 * readonly field.
 */
using Gardalor.RealTimeFrameProviding;
using System;

public sealed class EventSerializationContext
{
    private readonly Guid _channelId;

    private readonly Guid? _overriddenEventId;

    public EventSerializationContext(RawEvent rawEvent, Guid channelId, EventCategories eventCategories, Guid? overriddenEventId,
        EventDescription eventDescription)
    {
        RawEvent = rawEvent;
        _channelId = channelId;
        EventCategories = eventCategories;
        _overriddenEventId = overriddenEventId;
        EventDescription = eventDescription;
    }

    public RawEvent RawEvent { get; private set; }

    public Guid ChannelId
    {
        get { return _channelId; }
    }

    public EventCategories EventCategories { get; private set; }

    public Guid? OverriddenEventId
    {
        get { return _overriddenEventId; }
    }

    public EventDescription EventDescription { get; private set; }
}
