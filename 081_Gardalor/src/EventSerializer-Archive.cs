/*
 * Serializes a core event to a string. The raw event's Type.GUID selects its EventDescription from
 * the AnalystSource instance. The event, its channel id, its category, the optional replacement id
 * and that description are then wrapped in an EventEnvelope. A new EventJsonSerializer, built on
 * the given channels config reader, turns the envelope into text. HttpEventField is a mutable
 * holder for one named value with its HTTP data type and source Type.
 */
using Gardalor.ClientServer.HttpApi;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using System;

public class EventSerializer
{
    public static String GetSerializedEvent(CoreEvent coreEvent, Guid? overriddenEventId,
        IChannelsConfigReader channelsConfigReader)
    {
        EventJsonSerializer _serializer = new EventJsonSerializer(channelsConfigReader);

        EventDescription _eventDescription = AnalystSource
            .GetInstance().EventDescriptions[coreEvent.RawEvent.GetType().GUID];

        // overriddenEventId may be null and is handed to the envelope as it is, so the envelope
        // decides which id to use.
        EventEnvelope _rawEventDescription = new EventEnvelope(
            coreEvent.RawEvent,
            coreEvent.ChannelId,
            coreEvent.EventCategory,
            overriddenEventId,
            _eventDescription);

        return _serializer.SerializeEvent(_rawEventDescription);
    }
}

public sealed class HttpEventField
{
    private String _name;
    private HttpEventDataType _dataType;
    private Object _value;
    private Type _valueType;

    public HttpEventField(String memberName, HttpEventDataType dataType, Object memberValue,
        Type sourceType)
    {
        Name = memberName;
        DataType = dataType;
        Value = memberValue;
        ValueType = sourceType;
    }

    public String Name
    {
        get => _name;
        set => _name = value;
    }

    public HttpEventDataType DataType
    {
        get => _dataType;
        set => _dataType = value;
    }

    public Object Value
    {
        get => _value;
        set => _value = value;
    }

    public Type ValueType
    {
        get => _valueType;
        set => _valueType = value;
    }
}
