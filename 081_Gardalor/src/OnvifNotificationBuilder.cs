/*
 * Turns a ChannelEvent into an ONVIF NotificationMessageHolderType. The topics are joined into a
 * ConcreteSet topic expression, and a Message element carries the event time plus Source and Data
 * lists of SimpleItem name/value pairs. Those pairs come from reflection over the raw event's
 * fields that carry the ONVIF attributes. When no field is marked, the source falls back to
 * CameraName and VideoSourceToken from channel config, and the data falls back to a single
 * alert=true item. One XmlDocument per builder creates every node, and the nodes are returned
 * without being added to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Gardalor.Config;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.RealTimeFrameProviding;

class OnvifNotificationBuilder
{
    private readonly IChannelsConfigReader _channelsConfigReader;
    /// <summary>
    /// Serves only as a node factory; the nodes it creates stay detached from it and end up in the
    /// returned message objects.
    /// </summary>
    private readonly XmlDocument _xmlDocument = new XmlDocument();

    /// <summary>
    /// A single static instance is returned by reference when a raw event has no marked data
    /// fields, so nothing may add to it or change it.
    /// </summary>
    internal static readonly Dictionary<string, string> DefaultEventFields = new Dictionary<string, string> { { "alert", "true" }, };

    public OnvifNotificationBuilder(IChannelsConfigReader channelsConfigReader)
    {
        _channelsConfigReader = channelsConfigReader;
    }

    /// <summary>
    /// Example: topics A and B become one text node "A|B" inside the topic expression, while the
    /// model supplies the contents of the Message element.
    /// </summary>
    public NotificationMessageHolderType CreateNotificationMessage(ChannelEvent onvifCompatibleEvent)
    {
        var rawEvent = onvifCompatibleEvent.RawEvent;
        var model = GetNotificationMessageModel(rawEvent, onvifCompatibleEvent.ChannelId);
        var messageTopicsText = string.Join("|", onvifCompatibleEvent.Topics);
        var messageTopicsNode = _xmlDocument.CreateTextNode(messageTopicsText);
        var messageXml = GenerateNotificationMessageXml(model);

        return ProduceNotificationMessage(messageTopicsNode, messageXml);
    }

    private static NotificationMessageHolderType ProduceNotificationMessage(XmlNode messageTopicsNode, XmlElement messageXml)
    {
        var messageTopics = new TopicExpressionType
        {
            Dialect = "http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet",
            Any = new[] { messageTopicsNode },
        };

        var notificationMessage = new NotificationMessageHolderType
        {
            Topic = messageTopics,
            Message = messageXml,
        };

        return notificationMessage;
    }

    /// <summary>
    /// Scans the instance fields of the runtime type, public and non-public, but GetFields does not
    /// return private fields declared on base types, so marks on those are not seen. The dictionary
    /// is created only at the first marked field, so an event with no marked field gets the shared
    /// default. Keys are field names, and Add throws on a repeated name.
    /// </summary>
    private static Dictionary<string, string> ExtractOnvifEventFieldsWithValues(RawEvent rawEvent)
    {
        Dictionary<string, string> onvifEventFieldsWithValues = null;
        var rawEventType = rawEvent.GetType();
        var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        foreach (var field in rawEventType.GetFields(flags))
        {
            if (!(field.GetCustomAttribute(typeof(EventFieldIsUsedInOnvifAttribute)) is EventFieldIsUsedInOnvifAttribute))
                continue;

            var fieldValue = field.GetValue(rawEvent);
            var fieldValueString = GetFieldValueString(field, fieldValue);

            if (onvifEventFieldsWithValues == null)
                onvifEventFieldsWithValues = new Dictionary<string, string>();

            onvifEventFieldsWithValues.Add(field.Name, fieldValueString);
        }

        return onvifEventFieldsWithValues ?? DefaultEventFields;
    }

    /// <summary>
    /// Runs the same scan for the source attribute, but always returns a new dictionary, possibly
    /// empty, and the caller uses that to choose the fallback.
    /// </summary>
    private static Dictionary<string, string> ExtractAlternativeSourceFields(RawEvent rawEvent)
    {
        var alternativeSourceFieldsWithValues = new Dictionary<string, string>();
        var rawEventType = rawEvent.GetType();
        var flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        foreach (var field in rawEventType.GetFields(flags))
        {
            if (field.GetCustomAttribute<EventFieldIsUsedAsOnvifSourceAttribute>() == null)
                continue;

            var fieldValue = field.GetValue(rawEvent);
            var fieldValueString = GetFieldValueString(field, fieldValue);
            alternativeSourceFieldsWithValues.Add(field.Name, fieldValueString);
        }

        return alternativeSourceFieldsWithValues;
    }

    /// <summary>
    /// A char[] field becomes a string of all its characters, including any trailing zero chars. An
    /// int field marked with EventEnumDescriptionForIntField is shown by enum name: a value 3 that
    /// matches a member gives that member's name, and a value with no matching member stays "3".
    /// Every other value uses ToString, which throws on a null value.
    /// </summary>
    private static string GetFieldValueString(FieldInfo field, object fieldValue)
    {
        if (field.FieldType == typeof(char[]))
        {
            return new string((char[]) fieldValue);
        }

        if (field.FieldType == typeof(int))
        {
            var intDescriptionAttribute = field.GetCustomAttribute(typeof(EventEnumDescriptionForIntField));
            if (intDescriptionAttribute != null)
            {
                var description = (EventEnumDescriptionForIntField) intDescriptionAttribute;
                return Enum.Parse(description.EnumType, fieldValue.ToString()).ToString();
            }

        }

        return fieldValue.ToString();
    }

    /// <summary>
    /// Source fields are gathered before data fields from the same raw event, and EventTime is
    /// passed through unchanged to be formatted later.
    /// </summary>
    private NotificationModel GetNotificationMessageModel(RawEvent rawEvent, Guid channelId)
    {
        var eventSource = ExtractEventSourceFields(rawEvent, channelId);
        var innerFields = ExtractOnvifEventFieldsWithValues(rawEvent);
        return new NotificationModel(rawEvent.EventTime, eventSource, innerFields);
    }

    /// <summary>
    /// Any field marked as an ONVIF source replaces the channel-based default entirely, and the two
    /// are never merged.
    /// </summary>
    private Dictionary<string, string> ExtractEventSourceFields(RawEvent rawEvent, Guid channelGeneratedEventId)
    {
        var alternativeSource = ExtractAlternativeSourceFields(rawEvent);
        var hasAlternativeSourceFields = alternativeSource.Any();
        if (hasAlternativeSourceFields)
            return alternativeSource;

        return DefaultEventSource(channelGeneratedEventId);
    }

    /// <summary>
    /// An unknown channel id gives CameraName "NotAvailable" and a VideoSourceToken of Guid.Empty's
    /// string form, so this path always produces both items.
    /// </summary>
    private Dictionary<string, string> DefaultEventSource(Guid channelGeneratedEventId)
    {
        var generatedCompatibleChannel = _channelsConfigReader.FindChannelConfig(channelGeneratedEventId);
        var cameraName = generatedCompatibleChannel?.ChDef.Name ?? "NotAvailable";
        var cameraId = generatedCompatibleChannel?.ChDef.Id ?? Guid.Empty;

        return new Dictionary<string, string> { { "CameraName", cameraName }, { "VideoSourceToken", cameraId.ToString() }, };
    }

    /// <summary>
    /// XmlConvert in Utc mode converts a local-kind time to UTC, writes an unspecified-kind time as
    /// if it were UTC, and marks the text as UTC. Elements are in the ONVIF schema namespace, while
    /// their attributes have no namespace. Source is appended before Data, and an empty dictionary
    /// leaves an empty element.
    /// </summary>
    private XmlElement GenerateNotificationMessageXml(NotificationModel notificationMessageModel)
    {
        var utcTime = XmlConvert.ToString(notificationMessageModel.EventTime, XmlDateTimeSerializationMode.Utc);
        var utcTimeAttribute = _xmlDocument.CreateAttribute("UtcTime");
        utcTimeAttribute.Value = utcTime;

        // Every message gets the same PropertyOperation value, whatever the event.
        var propertyOperationAttribute = _xmlDocument.CreateAttribute("PropertyOperation");
        propertyOperationAttribute.Value = "Changed";

        var messageElement = _xmlDocument.CreateElement("Message", "http://www.onvif.org/ver10/schema");
        messageElement.Attributes.Append(utcTimeAttribute);
        messageElement.Attributes.Append(propertyOperationAttribute);

        var sourceElement = _xmlDocument.CreateElement("Source", "http://www.onvif.org/ver10/schema");
        foreach (var field in notificationMessageModel.SourceFields)
        {
            var simpleItemElement = CreateSimpleItemElement(field.Key, field.Value);
            sourceElement.AppendChild(simpleItemElement);
        }

        var dataElement = _xmlDocument.CreateElement("Data", "http://www.onvif.org/ver10/schema");
        foreach (var field in notificationMessageModel.EventData)
        {
            var simpleItemElement = CreateSimpleItemElement(field.Key, field.Value);
            dataElement.AppendChild(simpleItemElement);
        }

        messageElement.AppendChild(sourceElement);
        messageElement.AppendChild(dataElement);

        return messageElement;
    }

    private XmlElement CreateSimpleItemElement(string name, string value)
    {
        var nameAttribute = _xmlDocument.CreateAttribute("Name");
        nameAttribute.Value = name;
        var valueAttribute = _xmlDocument.CreateAttribute("Value");
        valueAttribute.Value = value;

        var element = _xmlDocument.CreateElement("SimpleItem", "http://www.onvif.org/ver10/schema");
        element.Attributes.Append(nameAttribute);
        element.Attributes.Append(valueAttribute);

        return element;
    }

    /// <summary>
    /// Holds the dictionaries by reference, so EventData may be the shared DefaultEventFields, and
    /// GenerateNotificationMessageXml only reads them.
    /// </summary>
    private class NotificationModel
    {
        private readonly DateTime _eventTime;
        private readonly IDictionary<string, string> _eventSourceFields;
        private readonly IDictionary<string, string> _eventData;

        public NotificationModel(DateTime eventTime, IDictionary<string, string> eventSourceFields, IDictionary<string, string> eventData)
        {
            _eventTime = eventTime;
            _eventSourceFields = eventSourceFields;
            _eventData = eventData;
        }

        public DateTime EventTime => _eventTime;
        public IDictionary<string, string> SourceFields => _eventSourceFields;
        public IDictionary<string, string> EventData => _eventData;
    }
}
