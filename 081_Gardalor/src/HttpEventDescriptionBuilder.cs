/*
 * Builds the list of named, typed values (HttpEventField) that describe one event for HTTP API
 * output; the JSON formatter turns each entry's name into a JSON key and picks the value encoding
 * from its data type. Extract reflects over the event's runtime type and keeps only the fields and
 * properties marked with the HTTP API attributes, mapping each member's CLR type through
 * GetDataType. ConstructDefaultDescriptions supplies the common entries for every event, and
 * ConstructCompatibilityDescription adds one extra string entry. The methods keep no state, and
 * callers join their results in whatever order they need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gardalor.ClientServer.HttpApi;
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace
public class HttpEventDescriptionBuilder
{
    /// <summary>
    /// These keys become JSON property names in the formatter's output, so renaming one changes
    /// what API clients receive.
    /// </summary>
    private const string EventIdKey = "EventId";
    private const string TimestampKey = "Timestamp";
    private const string EventDescriptionKey = "EventDescription";
    private const string IsAlarmEventKey = "IsAlarmEvent";
    private const string ChannelIdKey = "ChannelId";
    private const string ChannelNameKey = "ChannelName";
    private const string CommentKey = "Comment";
    /// <summary>
    /// Matched as a case-insensitive substring of the field description names, not as an exact
    /// name: a name such as "PlateTextUtf" also matches.
    /// </summary>
    private const string PlateTextFieldName = "plateText";
    private const string NumberplateKey = "Numberplate";

    /// <summary>
    /// Извлекает описания сведений, взятых из события для вывода в HTTP API 
    /// </summary>
    /// <param name="rawEvent">событие</param>
    /// <returns>описание сведений, содержащихся в событии</returns>
    public static ICollection<HttpEventField> Extract(RawEvent rawEvent)
    {
        // Fields are added before properties, so the output lists every marked field, in
        // reflection order, ahead of any marked property.
        var fieldsInfos = new List<HttpEventField>();

        Type eventType = rawEvent.GetType();

        // Non-public instance members are included and static ones are not; the helper returns
        // null for unmarked members, and the Where clause drops them.
        IEnumerable<HttpEventField> fieldsEnumerable =
            eventType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                .Select(eventField => ExtractFieldsInfos(rawEvent, eventField))
                .Where(eventFieldInfo => eventFieldInfo != null);

        // The LINQ chain is lazy, so the reflection reads and attribute checks actually run here,
        // when AddRange enumerates it.
        fieldsInfos.AddRange(fieldsEnumerable);
    
        IEnumerable<HttpEventField> propertiesEnumerable =
            eventType.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)
                .Select(eventPropertyInfo => ExtractPropertiesInfos(rawEvent, eventPropertyInfo))
                .Where(eventPropertyInfo => eventPropertyInfo != null);
        
        fieldsInfos.AddRange(propertiesEnumerable);

        return fieldsInfos;
    }

    /// <summary>
    /// Наполняет поля и свойства сведений об описании самого события в формате HTTP API
    /// </summary>
    /// <param name="httpSerializableEvent">событие</param>
    /// <param name="eventId">идентификтор события</param>
    /// <param name="channelsConfigReader">читатель конфигурации каналов</param>
    /// <returns>описание сведений, содержащихся в событии</returns>
    public static ICollection<HttpEventField> ConstructDefaultDescriptions(
        EventSerializationContext httpSerializableEvent,
        Guid eventId,
        Gardalor.Config.IChannelsConfigReader channelsConfigReader)
    {
        // Получаем название канала
        string channelName;
        // An empty channel id, or no config reader, gives an empty channel name instead of a
        // config lookup.
        if (httpSerializableEvent.ChannelId == Guid.Empty || channelsConfigReader == null)
        {
            channelName = string.Empty;
        }
        else
        {
            channelName =
                channelsConfigReader.FindChannelConfig(httpSerializableEvent.ChannelId).ChDef.Name;
        }

        // Получаем время события
        string timestamp = httpSerializableEvent.RawEvent.EventTime.ToString("dd.MM.yyyy HH:mm:ss");

        // Формируем описания сведений для общих полей события
        var defaultDescriptions = new List<HttpEventField>
        {
            new HttpEventField(EventIdKey, HttpEventDataType.Guid, eventId),
            new HttpEventField(TimestampKey, HttpEventDataType.Primitive, timestamp),
            new HttpEventField(EventDescriptionKey,
                HttpEventDataType.String,
                httpSerializableEvent.EventDescription.GUIName),
            new HttpEventField(IsAlarmEventKey,
                HttpEventDataType.Primitive,
                httpSerializableEvent.EventCategories == EventCategories.Alarm),
            new HttpEventField(ChannelIdKey,
                HttpEventDataType.Guid,
                httpSerializableEvent.ChannelId),
            new HttpEventField(ChannelNameKey,
                HttpEventDataType.String,
                channelName)
        };

        // The comment entry is optional and always comes last, so consumers cannot rely on its
        // presence or count on a fixed number of entries.
        if (!string.IsNullOrEmpty(httpSerializableEvent.RawEvent.Comment))
        {
            defaultDescriptions.Add(new HttpEventField(CommentKey,
                HttpEventDataType.String,
                httpSerializableEvent.RawEvent.Comment));
        }

        return defaultDescriptions;
    }

    /// <summary>
    /// Формирует обратно-совместимое описание события
    /// </summary>
    public static HttpEventField ConstructCompatibilityDescription(
        RawEvent rawEvent,
        EventDescription eventDescription)
    {
        // First requires at least one field description whose name contains the marker, and throws
        // InvalidOperationException otherwise; the field's value must be a char[], because it is
        // cast before being turned into a string.
        string numberPlate =
            new string((char[]) eventDescription.FieldsDescription.Values.First(x => x.Name.IndexOf(PlateTextFieldName, StringComparison.InvariantCultureIgnoreCase) != -1)
                .FieldInfo.GetValue(rawEvent));

        return new HttpEventField(NumberplateKey,
            HttpEventDataType.String,
            numberPlate);
    }

    /// <summary>
    /// Определяет, присутствует ли у события атрибут, указывающий, что оно используется в HTTP API 
    /// </summary>
    public static bool IsUsedInHttpApi(Type type)
    {
        // Passing true makes a marker attribute declared on a base event class count for derived
        // types as well.
        return
            type.GetCustomAttributes(true)
                .OfType<EventIsUsedInHttpApiAttribute>()
                .Any();
    }

    /// <summary>
    /// Распознает поле события, относящееся к HTTP API, и формирует его описание
    /// </summary>
    private static HttpEventField ExtractFieldsInfos(RawEvent rawEvent, FieldInfo eventField)
    {
        string fieldName = eventField.Name;

        object fieldValue = eventField.GetValue(rawEvent);

        Type enumType = null;

        bool shouldValueBeShown = false;

        // Every attribute is examined. The enum description is recorded even on unmarked fields
        // but only matters once the field is shown; if several enum descriptions are present, the
        // last one wins.
        foreach (object attributeObject in eventField.GetCustomAttributes(true))
        {
            if (attributeObject is EventFieldIsUsedInHttpApiAttribute)
            {
                shouldValueBeShown = true;
            }
            else
            {
                var enumDescription = attributeObject as EventEnumDescriptionForIntField;

                if (enumDescription != null)
                    enumType = enumDescription.EnumType;
            }
        }

        // The value has already been read, but an unmarked field is discarded here and filtered
        // out by Extract.
        if (!shouldValueBeShown)
        {
            return null;
        }

        // An enum description changes the mapping: an int field marked with
        // EventEnumDescriptionForIntField skips the Primitive branch and ends up as
        // EnumCollection, which the formatter writes as an array of enum names.
        HttpEventDataType httpEventDataType = GetDataType(eventField.FieldType, enumType != null);

        return new HttpEventField(fieldName, httpEventDataType, fieldValue, enumType);
    }

    /// <summary>
    /// Распознает свойство события, относящееся к HTTP API, и формирует его описание
    /// </summary>
    private static HttpEventField ExtractPropertiesInfos(RawEvent rawEvent, PropertyInfo propertyField)
    {
        string propertyName = propertyField.Name;

        object propertyValue = propertyField.GetValue(rawEvent, null);

        bool shouldValueBeShown = false;

        foreach (object attributeObject in propertyField.GetCustomAttributes(true))
        {
            if (attributeObject is EventPropertyIsUsedInHttpApiAttribute)
            {
                shouldValueBeShown = true;
            }
        }

        if (!shouldValueBeShown)
        {
            return null;
        }

        // Properties never carry an enum type, so an int property always maps to Primitive.
        HttpEventDataType httpEventDataType = GetDataType(propertyField.PropertyType, false);

        return new HttpEventField(propertyName, httpEventDataType, propertyValue);
    }

    /// <summary>
    /// Определяет тип данных события, суммируящего сведения в формате HTTP API
    /// </summary>
    private static HttpEventDataType GetDataType(Type type, bool hasEnumDescription)
    {
        // Types that match no branch stay Unknow, and the formatter's final branch serializes
        // their value as a whole.
        HttpEventDataType httpEventDataType = HttpEventDataType.Unknow;

        // IsPrimitive also covers bool, char, double and the other built-in numeric types. A
        // primitive other than Int32 that has an enum description (for example a byte) falls
        // through every branch and ends up as Unknow.
        if (type.IsPrimitive && !hasEnumDescription)
        {
            httpEventDataType = HttpEventDataType.Primitive;
        }
        else if (type == typeof(DateTime))
        {
            httpEventDataType = HttpEventDataType.DateTime;
        }
        else if (type == typeof(string))
        {
            httpEventDataType = HttpEventDataType.String;
        }
        else if (type == typeof(Guid))
        {
            httpEventDataType = HttpEventDataType.Guid;
        }
        else if (type == typeof(byte[]))
        {
            httpEventDataType = HttpEventDataType.Blob;
        }
        else if (type == typeof(char[]))
        {
            httpEventDataType = HttpEventDataType.VarChar;
        }
        else if ((type == typeof(List<Int32>) || type == typeof(Int32)) && hasEnumDescription)
        {
            httpEventDataType = HttpEventDataType.EnumCollection;
        }

        return httpEventDataType;
    }
}
