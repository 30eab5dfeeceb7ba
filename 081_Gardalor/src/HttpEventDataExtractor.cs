#region

using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.HttpApi;
using Gardalor.Config;
using Gardalor.HttpApi;
using Gardalor.RealTimeFrameProviding;

#endregion

/// <summary>
/// Извлекает данные из события.
/// </summary>
public class HttpEventDataExtractor
{
	#region Константы

	/// <summary>
	/// Ключ для уникального идентификатора события
	/// </summary>
	private const string EventIdKey = "EventId";

	/// <summary>
	/// Ключ для временной метки события.
	/// </summary>
	private const string TimestampKey = "Timestamp";

    /// <summary>
    /// Ключ для временной метки события.
    /// </summary>
    private const string BinaryTimestampKey = "BinaryTimestamp";

    /// <summary>
    /// Ключ для временной метки события.
    /// </summary>
    private const string ZonedTimestampKey = "ZonedTimestamp";

    /// <summary>
    /// Ключ для описания события.
    /// </summary>
    private const string EventDescriptionKey = "EventDescription";

	/// <summary>
	/// Ключ для индикации того, что это событие - тревога или нет.
	/// </summary>
	private const string IsAlarmEventKey = "IsAlarmEvent";

	/// <summary>
	/// Ключ для уникального идентификатора канала.
	/// </summary>
	private const string ChannelIdKey = "ChannelId";

	/// <summary>
	/// Ключ для наименования канала.
	/// </summary>
	private const string ChannelNameKey = "ChannelName";

	/// <summary>
	/// Ключ для комментария.
	/// </summary>
	private const string CommentKey = "Comment";

	/// <summary>
	/// Название поля в сообщении для распознанного номера автомобиля (для совместимости).
	/// </summary>
	private const string PlateTextName = "plateText";

	/// <summary>
	/// Ключ ключа номерного знака.
	/// </summary>
	private const string NumberplateKey = "Numberplate";

	#endregion

	
	/// <summary>
	/// Извлекает данные из события.
	/// </summary>
	/// <param name="rawEvent">Событие, данные из которого надо вычленить</param>
	/// <returns>Найденные данные в виде коллекции объектов <see cref="HttpEventField"/></returns>
	public static ICollection<HttpEventField> Extract(RawEvent rawEvent)
	{
		// Fields come first and properties second, so the output order follows reflection order
		// within each group; members not marked for the HTTP API are dropped as null.
		var eventFieldsData = new List<HttpEventField>();
		System.Type rawEventType = rawEvent.GetType();

		// Non-public instance fields are included, so a private field marked with the attribute is
		// still exported.
		IEnumerable<HttpEventField> fieldsInfosIEnumerable =
			rawEventType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Select(eventField => ExtractFieldsInfos(rawEvent, eventField)).Where(
				eventFieldInfo => eventFieldInfo != null);
		eventFieldsData.AddRange(fieldsInfosIEnumerable);

		IEnumerable<HttpEventField> propertiesInfosIEnumerable =
			rawEventType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Select(eventProperty =>ExtractPropertiesInfos(rawEvent, eventProperty)).Where(
				eventPropertyInfo => eventPropertyInfo != null);
		eventFieldsData.AddRange(propertiesInfosIEnumerable);

		return eventFieldsData;
	}


    /// <summary>
    /// Builds the fixed fields every event carries, in a fixed order, ahead of any event-specific
    /// fields.
    /// </summary>
    public static ICollection<HttpEventField> ConstructDefaultDescriptions(EventEnvelope httpSerializableEvent,Guid eventId,IChannelsConfigReader channelsConfigReader)
    {
        string eventChannelName;
        // With no channel or no config reader the name is empty rather than looked up; a channel
        // id missing from the config is not guarded here.
        if (httpSerializableEvent.ChannelId == Guid.Empty || channelsConfigReader == null)
            eventChannelName = string.Empty;
        else
            eventChannelName = channelsConfigReader.FindChannelConfig(httpSerializableEvent.ChannelId).ChDef.Name;
        string timestamp = httpSerializableEvent.RawEvent.EventTime.ToString(DateFormats.DateTimeFormat);
        // ToBinary keeps the DateTime Kind with the ticks, so the value can be restored exactly
        // with DateTime.FromBinary.
        long zonedTimeStamp = httpSerializableEvent.RawEvent.EventTime.ToBinary();
        // The zzz part adds the offset, e.g. "05.03.2021 14:07:09.123 +03:00" for a local time in
        // UTC+3.
        string zonedTimeStamp1 = httpSerializableEvent.RawEvent.EventTime.ToString(format: "dd.MM.yyyy HH:mm:ss.fff zzz");

        return new List<HttpEventField>
        {
            new HttpEventField(EventIdKey, HttpEventDataType.Guid, eventId),
            new HttpEventField(TimestampKey, HttpEventDataType.Primitive, timestamp), 
            new HttpEventField(BinaryTimestampKey, HttpEventDataType.Primitive, zonedTimeStamp),
            new HttpEventField(ZonedTimestampKey, HttpEventDataType.Primitive, zonedTimeStamp1),
            new HttpEventField(EventDescriptionKey, HttpEventDataType.String,httpSerializableEvent.EventDescription.GUIName), 
            new HttpEventField(IsAlarmEventKey, HttpEventDataType.Primitive,httpSerializableEvent.EventCategories== EventCategories.Alarm),
            new HttpEventField(ChannelIdKey, HttpEventDataType.Guid,httpSerializableEvent.ChannelId),
            new HttpEventField(ChannelNameKey, HttpEventDataType.String,eventChannelName), 
            new HttpEventField(CommentKey, HttpEventDataType.String,httpSerializableEvent.RawEvent.Comment),
        };
    }

    /// <summary>
    /// Создать описание атрибута event (номер автомобиля):
    /// Название атрибута Numberplate (если артибут объявлен в коде).
    /// Раньше в событии ALP было поле plateText (теперь устарело).
    /// Поэтому для совместимости: отдаём это поле с именем Numberplate.
    /// </summary>
    /// <returns>Описание поля (атрибута события)</returns>
    public static HttpEventField ConstructCompatibilityDescription(RawEvent rawEvent,
        EventDescription eventDescription)
    {
        // получить номер автомобиля в AlpEvent
        string numberplate = new string((char[])eventDescription.FieldsDescription.Values.First(x => x.Name.IndexOf(PlateTextName, StringComparison.InvariantCultureIgnoreCase) != -1).FieldInfo.GetValue(rawEvent));
        // The value goes out under the Numberplate key whatever the matching field is called.
        return new HttpEventField(NumberplateKey, HttpEventDataType.String, numberplate);
    }

    /// <summary>
    /// Извлекает информацию о событии, объявленном в коде
    /// </summary>
    /// <param name="eventType">Тип события, данные которого надо узнать.</param>
    /// <returns>
    /// Если событие объявлено с меткой EventIsUsedInHttpApiAttribute, то будет возвращено
    /// true, иначе false.
    /// </returns>
    public static bool IsUsedInHttpApi(Type eventType)
	{
		// Inherited attributes count too, because GetCustomAttributes is called with true.
		IEnumerable<EventIsUsedInHttpApiAttribute> attributes =
			eventType.GetCustomAttributes(true).OfType<EventIsUsedInHttpApiAttribute>();
		return attributes.Any();
	}

	/// <summary>
	/// Возвращает список возможных режимов доступности информации о событии в HTTP API.
	/// </summary>
	/// <param name="eventSaveMode">Параметры регистрации события.</param>
	/// <returns>Режимы доступности информации о событии в HTTP API.</returns>
	public static List<HttpEventAvailabilityMode> GetHttpEventAvailabilityModes(EventSaveMode eventSaveMode)
	{
		// Save modes not listed in the switch leave Undefined, so the result holds only what
		// GetFlags yields for that value.
		HttpEventAvailabilityMode result = HttpEventAvailabilityMode.Undefined;
		switch (eventSaveMode)
		{
			case EventSaveMode.Empty:
			case EventSaveMode.EmptyCreateAlarm:
				result = HttpEventAvailabilityMode.RealTime;
				break;
			case EventSaveMode.Primary:
			case EventSaveMode.PrimaryCreateAlarm:
				// Primary modes are available both in real time and in the special archive; Empty
				// modes only in real time.
				result = HttpEventAvailabilityMode.RealTime | HttpEventAvailabilityMode.SpecialArchive;
				break;
		}

		return EnumHelper.GetFlags<HttpEventAvailabilityMode>((int)result);
	}

    /// <summary>
    /// Обработать поле, объявленное в коде события.
    /// </summary>
    /// <param name="rawEvent"></param>
    /// <param name="eventField">Данные, необходимые для доступа к полю. Для поля класса.</param>
    /// <returns>Необходимые данные о поле и его значениии.</returns>
    private static HttpEventField ExtractFieldsInfos(RawEvent rawEvent, System.Reflection.FieldInfo eventField)
	{
        // дефолтный ответ для сериализации
        string name = eventField.Name;
        // The value is read before the attribute check, so even unexported fields are read once.
        object value = eventField.GetValue(rawEvent);
        Type enumType = null;

        //изучить атрибут
		bool isFieldUsed = false;
		foreach (object customAttr in eventField.GetCustomAttributes(true))
		{
			//изучить атрибут
			var eventFieldIsUsedInHttpApiAttribute = customAttr as EventFieldIsUsedInHttpApiAttribute;
			if (eventFieldIsUsedInHttpApiAttribute != null)
			{
				//дефолтный ответ поля события объявлен как используемый в HTTP
                isFieldUsed = true;

                //атрибут задаёт имя
				if (!string.IsNullOrEmpty(eventFieldIsUsedInHttpApiAttribute.Name))
                    name = eventFieldIsUsedInHttpApiAttribute.Name;

                // A field can carry both attributes, so the loop keeps going rather than stopping
                // at the first match.
                continue;
			}

			var enumDescriptionForIntAttribute = customAttr as EventEnumDescriptionForIntField;
			if (enumDescriptionForIntAttribute != null)
			{
                //атрибут задаёт тип поля
                enumType = enumDescriptionForIntAttribute.EnumType;
                continue;
            }
		}

		// A field with only the enum attribute is still skipped; the HTTP API attribute is
		// required.
		if (isFieldUsed == false)
			return null;

        // узнать тип по типу CLR
        HttpEventDataType type = ExtractType(eventField.FieldType, enumType != null);

        return new HttpEventField(name, type, value, enumType);
	}

	/// <summary>
	/// Обработать свойство, объявленное в коде события.
	/// </summary>
	/// <param name="rawEvent"></param>
	/// <param name="propertyField">Данные, необходимые для доступа к свойству. Для свойства класса</param>
	/// <returns>Необходимые данные о свойстве</returns>
	private static HttpEventField ExtractPropertiesInfos(RawEvent rawEvent, System.Reflection.PropertyInfo propertyField)
	{
        //дефолтный ответ для сериализации
        string name = propertyField.Name;
        // The getter runs for every property, marked or not, so a throwing getter aborts the whole
        // extraction.
        object value = propertyField.GetValue(rawEvent, null);

        bool isFieldUsed = false;
        foreach (object customAttr in propertyField.GetCustomAttributes(true))
        {
            //изучить атрибут атрибут
            var eventFieldIsUsedInHttpApiAttribute = customAttr as EventPropertyIsUsedInHttpApiAttribute;
            if (eventFieldIsUsedInHttpApiAttribute != null)
            {
                //дефолтный ответ свойства события объявлен как используемый в HTTP
                isFieldUsed = true;

                //атрибут задаёт имя
                if (!string.IsNullOrEmpty(eventFieldIsUsedInHttpApiAttribute.Name))
                    name = eventFieldIsUsedInHttpApiAttribute.Name;
            }
        }

        if (isFieldUsed == false)
            return null;

		// узнать тип по типу CLR
        HttpEventDataType type = ExtractType(propertyField.PropertyType, false);

        return new HttpEventField(name, type, value);
	}

	/// <summary>
	/// Узнать тип данных из В HTTP API по типу CLR.
	/// </summary>
	/// <param name="type"></param>
	/// <param name="hasEnumDescriptionForIntField"></param>
	/// <returns></returns>
	private static HttpEventDataType ExtractType(Type type, bool hasEnumDescriptionForIntField)
	{
        HttpEventDataType result = HttpEventDataType.Unknow;

        // An int with an enum description must skip Primitive so it can fall through to
        // EnumCollection below.
        if (type.IsPrimitive && !hasEnumDescriptionForIntField)
		{
            result = HttpEventDataType.Primitive;
		}
		else if (type == typeof(DateTime))
		{
            result = HttpEventDataType.DateTime;
		}
		else if (type == typeof(string))
		{
            result = HttpEventDataType.String;
		}
		else if (type == typeof(Guid))
		{
            result = HttpEventDataType.Guid;
		}
		else if (type == typeof(byte[]))
		{
            result = HttpEventDataType.Blob;
		}
		else if (type == typeof(char[]))
		{
            result = HttpEventDataType.VarChar;
		}
		else if ((type == typeof(List<int>) || type == typeof(int)) && hasEnumDescriptionForIntField)
		{
            // Only int and List<int> become EnumCollection; other types with an enum description
            // stay Unknow.
            result = HttpEventDataType.EnumCollection;
		}
        
		return result;
	}
}
