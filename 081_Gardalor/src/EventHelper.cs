/*
 * Turns a core event into a JSON-like text object for an HTTP interface. EventSerializer looks up
 * the event's description by the GUID of the raw event's runtime type, bundles event, channel,
 * category, optional overriding id and description into an EventDescriptionContainer, and hands it
 * to one shared EventJsonSerializer. That serializer writes the general fields from
 * EventFieldExtractor.BuildEventFields, then the raw event's fields and properties that carry the
 * HTTP API attributes, found by reflection, and for one description GUID an extra Numberplate
 * field. Each value is rendered by the HttpEventDataType that ConvertType picks from the member's
 * CLR type and any enum attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Gardalor;
using Gardalor.ClientServer.HttpApi;
using Gardalor.RealTimeFrameProviding;
using Common;
using Common.Utils;
using GlobalConsts;
using ServiceContainer = Gardalor.ServiceContainer;

public class EventSerializer
{
    public static string GetSerializedEvent(
        CoreEvent coreEvent,
        Guid? overriddenEventId)
    {
        // The key is Type.GUID of the concrete raw event class, so each raw event type needs its
        // own description entry.
        var eventDescription = DeviceTypeCatalog.GetDescrProvider().EventDescriptions[coreEvent.RawEvent.GetType().GUID];

        var container = new EventDescriptionContainer(
            coreEvent.RawEvent,
            coreEvent.ChannelId,
            coreEvent.EventCategory,
            overriddenEventId,
            eventDescription);
        return _serializer.Serialize(container);
    }

    /// <summary>
    /// Shared by every call; the serializer's only instance state is a readonly culture, so nothing
    /// carries over between calls.
    /// </summary>
    static readonly EventJsonSerializer _serializer = new EventJsonSerializer();
}

/// <summary>
/// Read-only after construction, since every property has a private setter assigned only here.
/// </summary>
public class EventDescriptionContainer
{
    public RawEvent RawEvent { get; private set; }
    public Guid ChannelId { get; private set; }
    public EventCategories EventCategories { get; private set; }
    public Guid? OverriddenEventId { get; private set; }
    public EventDescription EventDescription { get; private set; }

    public EventDescriptionContainer(RawEvent rawEvent, Guid channelId, EventCategories eventCategories,
        Guid? overriddenEventId, EventDescription eventDescription)
    {
        RawEvent = rawEvent;
        ChannelId = channelId;
        EventCategories = eventCategories;
        OverriddenEventId = overriddenEventId;
        EventDescription = eventDescription;
    }
}

/// <summary>
/// One named output value. DataType decides how ExtractFieldValue renders Value; ValueType is read
/// only for EnumCollection items, where it must be the enum type.
/// </summary>
public class EventDataItem
{
    public string Name { get; set; }
    public HttpEventDataType DataType { get; set; }
    public object Value { get; set; }
    public Type ValueType { get; set; }
    
    public EventDataItem()
    {
    }

    public EventDataItem(string name, HttpEventDataType dataType, object value, Type valueType)
    {
        Name = name;
        DataType = dataType;
        Value = value;
        ValueType = valueType;
    }
}

public class EventFieldExtractor
{
    const string EventIdStr = "EventId";
    const string EventTimeStr = "Timestamp";
    const string EventDescriptionStr = "EventDescription";
    const string IsAlarmEventStr = "IsAlarmEvent";
    const string ChannelIdPropertyStr = "ChannelId";
    const string ChannelNamePropertyStr = "ChannelName";
    const string CommentPropertyStr = "Comment";
    const string PlateTextPropertyStr = "plateText";
    const string NumberPlatePropertyStr = "Numberplate";

    /// <summary>
    /// Reads public and non-public instance fields of the runtime type, then its properties,
    /// keeping only members the helpers accept, fields before properties. With these flags
    /// GetFields does not return private fields declared in base classes.
    /// </summary>
    public static ICollection<EventDataItem> Extract(RawEvent rawEvent)
    {
        var eventType = rawEvent.GetType();

        var httpApiEventInfos = new List<EventDataItem>();

        FieldInfo[] fields = eventType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var receivedFieldsInfos = from field in fields
                                  select ExtractFieldsInfos(rawEvent, field) into eventFieldInfo
                                  where eventFieldInfo != null
                                  select eventFieldInfo;
        httpApiEventInfos.AddRange(receivedFieldsInfos);
        

        PropertyInfo[] propertyInfos = eventType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var receivedPropertiesInfos = from field in propertyInfos
                                      select ExtractPropertiesInfos(rawEvent, field) into eventPropertyInfo
                                      where eventPropertyInfo != null
                                      select eventPropertyInfo;
        httpApiEventInfos.AddRange(receivedPropertiesInfos);

        return httpApiEventInfos;
    }

    /// <summary>
    /// eventId is the id to publish, which the serializer takes from the override or the
    /// description GUID. The list always holds the six general fields in this order, with Comment
    /// appended only when the raw event's comment is non-empty.
    /// </summary>
    public static ICollection<EventDataItem> BuildEventFields(EventDescriptionContainer eventDescr, Guid eventId)
    {
        // An empty channel id gives an empty name without asking the channel provider.
        var channelName = eventDescr.ChannelId == Guid.Empty
            ? string.Empty
            : ChannelDirectory.ChannelProvider.GetChannel(eventDescr.ChannelId).Name;

        var httpApiEventInfos = new List<EventDataItem>
                                    {
                                        new EventDataItem(EventIdStr, HttpEventDataType.Guid, eventId, null),
                                        new EventDataItem(EventTimeStr, HttpEventDataType.Primitive, eventDescr.RawEvent.EventTime, null),
                                        new EventDataItem(EventDescriptionStr, HttpEventDataType.String, eventDescr.EventDescription.GUIName, null), 
                                        new EventDataItem(IsAlarmEventStr, HttpEventDataType.Primitive, eventDescr.EventCategories == EventCategories.Alarm, null),
                                        new EventDataItem(ChannelIdPropertyStr, HttpEventDataType.Guid, eventDescr.ChannelId, null),
                                        new EventDataItem(ChannelNamePropertyStr, HttpEventDataType.String, channelName, null)
                                    };
        if (!string.IsNullOrEmpty(eventDescr.RawEvent.Comment))
        {
            httpApiEventInfos.Add(new EventDataItem(CommentPropertyStr, HttpEventDataType.String,
                                                       eventDescr.RawEvent.Comment, null));
        }
        return httpApiEventInfos;
    }

    /// <summary>
    /// Takes the first field description whose name contains plateText, ignoring case, and reads
    /// that field from the raw event as a char array. First throws when no description matches, and
    /// the field must hold a char[] for the cast.
    /// </summary>
    public static EventDataItem ConstructCompatibilityDescription(RawEvent rawEvent, EventDescription eventDescription)
    {
        var val =
                new string((char[])eventDescription.FieldsDescription.Values.First(
                    x => x.Name.IndexOf(PlateTextPropertyStr, StringComparison.InvariantCultureIgnoreCase) != -1).FieldInfo.GetValue(rawEvent));

        return new EventDataItem(NumberPlatePropertyStr, HttpEventDataType.String, val, null);
    }

    public static bool HasHttpApiAttribute(Type rawEventType)
    {
        // Attributes inherited from base types count as well, since inherit is true.
        return rawEventType.GetCustomAttributes(true).OfType<EventIsUsedInHttpApiAttribute>().Any();
    }

    /// <summary>
    /// Returns null unless the field carries EventFieldIsUsedInHttpApiAttribute. An
    /// EventEnumDescriptionForIntField attribute supplies the enum type; if several are present,
    /// the last one enumerated wins.
    /// </summary>
    static EventDataItem ExtractFieldsInfos(RawEvent rawEvent, FieldInfo eventField)
    {
        var name = eventField.Name;
        // The value is read before the attribute check, so every field is read, including those
        // skipped.
        var value = eventField.GetValue(rawEvent);
        Type enumFieldType = null;
        bool isProperEventFieldInfo = false;
        foreach (var attribute in eventField.GetCustomAttributes(true))
            {
                if (attribute is EventFieldIsUsedInHttpApiAttribute)
                {
                    isProperEventFieldInfo = true;
                }
                else if (attribute is EventEnumDescriptionForIntField)
                {
                    var attr = attribute as EventEnumDescriptionForIntField;
                    enumFieldType = attr.EnumType;
                }
            }
        if (!isProperEventFieldInfo)
            return null;
        var httpEventType = ConvertType(eventField.FieldType, enumFieldType != null);

        var result = new EventDataItem
                         {
                             Name = name,
                             DataType = httpEventType,
                             Value = value,
                             ValueType = enumFieldType
                         };

        return result;
    }

    /// <summary>
    /// Like the field case, but only EventPropertyIsUsedInHttpApiAttribute counts and enum
    /// attributes are ignored, so a property never becomes EnumCollection and ValueType stays null.
    /// </summary>
    static EventDataItem ExtractPropertiesInfos(RawEvent rawEvent, PropertyInfo propertyField)
    {
        var name = propertyField.Name;
        // The getter runs for every property, marked or not, because the value is read before the
        // attribute check.
        var value = propertyField.GetValue(rawEvent, null);
        bool isProperEventFieldInfo = false;
        foreach (var attribute in propertyField.GetCustomAttributes(true))
        {
            if (attribute is EventPropertyIsUsedInHttpApiAttribute)
            {
                isProperEventFieldInfo = true;
            }
        }
        if (!isProperEventFieldInfo)
            return null;
        var httpEventType = ConvertType(propertyField.PropertyType, false);
        var result = new EventDataItem
                         {
                             Name = name,
                             DataType = httpEventType,
                             Value = value,
                             ValueType = null
                         };

        return result;
    }

    /// <summary>
    /// Checks run in order and the first match wins. An int with the enum attribute skips Primitive
    /// and becomes EnumCollection; the same int without it is Primitive; a long with the attribute
    /// matches nothing and stays Unknow, as do enums, decimal and other types.
    /// </summary>
    static HttpEventDataType ConvertType(Type eventFieldType, bool hasEnumAttribute)
    {
        var httpEventType = HttpEventDataType.Unknow;

        if (eventFieldType.IsPrimitive && !hasEnumAttribute)
            httpEventType = HttpEventDataType.Primitive;

        else if (eventFieldType == typeof(DateTime))
            httpEventType = HttpEventDataType.DateTime;

        else if (eventFieldType == typeof(string))
            httpEventType = HttpEventDataType.String;

        else if (eventFieldType == typeof(Guid))
            httpEventType = HttpEventDataType.Guid;

        else if (eventFieldType == typeof(byte[]))
            httpEventType = HttpEventDataType.Blob;

        else if (eventFieldType == typeof(char[]))
            httpEventType = HttpEventDataType.VarChar;
        
        else if ((eventFieldType == typeof(List<int>) || eventFieldType == typeof(int)) && hasEnumAttribute)
            httpEventType = HttpEventDataType.EnumCollection;

        return httpEventType;
    }
}

internal class EventJsonSerializer
{
    /// <summary>
    /// Events whose description GUID equals this value get the extra Numberplate field.
    /// </summary>
    static readonly Guid _dynUniObjectEventIdGuid = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

    /// <summary>
    /// The published EventId is the override when given, else the description GUID. Each field goes
    /// on its own line after CRLF and a tab: general fields, then reflected members, then the
    /// optional Numberplate field.
    /// </summary>
    public string Serialize(EventDescriptionContainer eventSourceGenerationContainer)
    {
        var overridedEventType = eventSourceGenerationContainer.OverriddenEventId ?? eventSourceGenerationContainer.EventDescription.GUID;

        var sb = new StringBuilder();
        sb.Append("{");

        var generalFieldsCollection = EventFieldExtractor.BuildEventFields(eventSourceGenerationContainer, overridedEventType);
        var fieldsCollection = EventFieldExtractor.Extract(eventSourceGenerationContainer.RawEvent);
        ConvertFieldsToStringAndAppend(generalFieldsCollection, sb);
        // The general list always has at least six items, so only the reflected members decide
        // whether a separating comma is needed.
        if (fieldsCollection.Count != 0) sb.Append(',');
        ConvertFieldsToStringAndAppend(fieldsCollection, sb);

        if (eventSourceGenerationContainer.EventDescription.GUID == _dynUniObjectEventIdGuid)
        {
            var compatibilityDescription =
                EventFieldExtractor.ConstructCompatibilityDescription(eventSourceGenerationContainer.RawEvent,
                                                                      eventSourceGenerationContainer.EventDescription);
            // General fields always precede, so a comma is always needed here.
            sb.Append(',');
            AppendFieldToString(compatibilityDescription, sb);
        }

        sb.Append("\r\n}");
        return sb.ToString();
    }

    void AppendFieldToString(EventDataItem generalFieldInfo, StringBuilder sb)
    {
        var fieldName = generalFieldInfo.Name;
        var fieldValue = ExtractFieldValue(generalFieldInfo);

        sb.AppendFormat(Culture, "\r\n\t\"{0}\" : {1}", fieldName, fieldValue);
    }

    /// <summary>
    /// Writes items in collection order with a comma after each but the last; an empty collection
    /// writes nothing.
    /// </summary>
    void ConvertFieldsToStringAndAppend(ICollection<EventDataItem> eventExtractedFields, StringBuilder sb)
    {
        if (eventExtractedFields.Count == 0)
            return;
        for (int i = 0; i < eventExtractedFields.Count - 1; i++)
        {
            var fieldInfo = eventExtractedFields.ElementAt(i);
            AppendFieldToString(fieldInfo, sb);
            sb.Append(','); 
        }
        var fi = eventExtractedFields.ElementAt(eventExtractedFields.Count - 1);
        AppendFieldToString(fi, sb);
    }

    /// <summary>
    /// String-like values are wrapped in quotes, and a quote, backslash or control character inside
    /// the value is escaped.
    /// </summary>
    static string ExtractFieldValue(EventDataItem generalFieldInfo)
    {
        var val = generalFieldInfo.Value;
        var httpEventDataType = generalFieldInfo.DataType;
        var fieldType = generalFieldInfo.ValueType;
        string fieldValue;
        bool hasQuote = false;
        if (httpEventDataType == HttpEventDataType.VarChar)
        {
            fieldValue = new string((char[])val);
            hasQuote = true;
        }
        else if (httpEventDataType == HttpEventDataType.Blob)
        {
            fieldValue = ChannelDirectory.ToStringHexRepresentation((byte[])val);
            hasQuote = true;
        }
        else if (httpEventDataType == HttpEventDataType.String)
        {
            fieldValue = (string)val;
            hasQuote = true;
        }
        else if (httpEventDataType == HttpEventDataType.EnumCollection)
        {
            var list = new List<string>();
            // Lists every enum member whose int value equals a stored int, so aliases with the
            // same value all appear. A List<int> value is matched element by element.
            var ints = val as List<int> ?? new List<int> { (int)val };
            // The enum must have int as its underlying type, since each value is unboxed to int.
            // Names come in Enum.GetValues order, sorted by value, not in stored order, and a
            // stored int with no member adds nothing.
            foreach (var t in Enum.GetValues(fieldType))
            {
                if (ints.Contains((int)t))
                    list.Add(t.ToString());
            }
            fieldValue = JsonConverter.ToJsonString(list.ToArray());
        }
        else if (httpEventDataType == HttpEventDataType.Unknow)
        {
            // Unknow values are quoted text, and a null value is written as null.
            fieldValue = val != null ? val.ToString() : "null";
            hasQuote = val != null;
        }
        else
        {
            // Primitive, DateTime and Guid values are rendered by JsonConverter.ToJsonString and
            // are neither quoted nor escaped here.
            fieldValue = JsonConverter.ToJsonString(val);
        }
        if (hasQuote)
            fieldValue = "\"" + EscapeJson(fieldValue) + "\"";
        return fieldValue;
    }

    static string EscapeJson(string s)
    {
        if (s == null)
            return s;
        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            if (c == '"' || c == '\\')
                sb.Append('\\').Append(c);
            else if (c < ' ')
                sb.Append("\\u").Append(((int)c).ToString("x4", System.Globalization.CultureInfo.InvariantCulture));
            else
                sb.Append(c);
        }
        return sb.ToString();
    }

    readonly System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.GetCultureInfo("ru-RU");
}
