/*
 * Serializes a core event to a string: it looks up the event description by the GUID of the raw
 * event's runtime type, then wraps the event, channel, category, optional override id and
 * description in an envelope for the JSON serializer.
 */
using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public class CoreEventSerializer
{
    public static string GetSerializedEvent(CoreEvent coreEvent, Guid? overriddenEventId, IChannelsConfigReader channelsConfigReader)
    {
        var formatter = new EventJsonSerializer(channelsConfigReader);
        var description = AnalystSource.GetInstance().EventDescriptions[coreEvent.RawEvent.GetType().GUID];
        var context = new EventEnvelope(coreEvent.RawEvent, coreEvent.ChannelId, coreEvent.EventCategory, overriddenEventId, description);
        return formatter.SerializeEvent(context);
    }
}
