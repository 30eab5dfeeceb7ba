/*
 * Builds the JSON object text for an event envelope by hand. Default fields come first, then
 * fields taken by reflection from the raw event, then a compatibility Numberplate field for one
 * fixed event type. Each field goes on its own tab-indented line as a name and a value, and
 * GetValueStr produces the value text from the field's data type. The caller writes the commas
 * between collections, and AppendEventDataCollection writes the commas inside a collection.
 */
using Gardalor.ClientServer.HttpApi;
using Gardalor.Config;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

internal class EventJsonSerializer
{

	/// <summary>
	/// A fixed culture for AppendFormat, so the output does not depend on the thread culture.
	/// </summary>
	private readonly CultureInfo _cultureInfo = CultureInfo.GetCultureInfo("ru-RU");
	private readonly IChannelsConfigReader _channelsConfigReader;

	public EventJsonSerializer(IChannelsConfigReader channelsConfigReader)
	{
		_channelsConfigReader = channelsConfigReader;
	}


	public string SerializeEvent(EventEnvelope httpSerializableEvent)
	{

		//константы
		var eventId = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

		//идентификатор события
		Guid eventIdForDescription = httpSerializableEvent.OverriddenEventId ??
					httpSerializableEvent.EventDescription.GUID;



		var stringBuilder = new StringBuilder();
		stringBuilder.Append("{");

		//типовые основные поля

		var defaultEventInfos = HttpEventDataExtractor.ConstructDefaultDescriptions(httpSerializableEvent, eventIdForDescription, _channelsConfigReader);
		var rawEventInfos = HttpEventDataExtractor.Extract(httpSerializableEvent.RawEvent);
		AppendEventDataCollection(defaultEventInfos, stringBuilder);
		// The comma is written only when raw fields follow. ConstructDefaultDescriptions always
		// returns nine fields, so the default block is never empty.
		if (rawEventInfos.Count > 0) 
			stringBuilder.Append(',');
		AppendEventDataCollection(rawEventInfos, stringBuilder);

		//устаревшие поля, необходимые для совместимости
		if (httpSerializableEvent.EventDescription.GUID == eventId)
		{
			// Throws if the event description has no field whose name contains plateText, because
			// First is used.
			var numberplate = HttpEventDataExtractor.ConstructCompatibilityDescription(httpSerializableEvent.RawEvent, httpSerializableEvent.EventDescription);
			stringBuilder.Append(',');
			AppendEventData(numberplate, stringBuilder);
		}

		stringBuilder.Append("\r\n}");

        return stringBuilder.ToString();
	}

	private void AppendEventData(HttpEventField eventData, StringBuilder stringBuilder)
	{
		string name = eventData.Name;
		string value = GetValueStr(eventData);

		stringBuilder.AppendFormat(_cultureInfo, "\r\n\t\"{0}\" : {1}", name, value);
	}

	private void AppendEventDataCollection(ICollection<HttpEventField> eventDatas, StringBuilder stringBuilder)
	{
		const int oneElementMember = 1;
		if (eventDatas.Count == 0)
			return;

		// Every element except the last is followed by a comma, so fields a, b and c are written
		// as a, b, c.
		for (int i = 0; i < eventDatas.Count - oneElementMember; i++)
		{
			HttpEventField eventData = eventDatas.ElementAt(i);
			AppendEventData(eventData, stringBuilder);
			stringBuilder.Append(',');
		}

		HttpEventField lastEventData = eventDatas.ElementAt(eventDatas.Count - 1);
		AppendEventData(lastEventData, stringBuilder);
	}

	private static string GetValueStr(HttpEventField eventData)
	{
		object value = eventData.Value;
		HttpEventDataType type = eventData.DataType;
		Type enumType = eventData.ValueType;
		string result;

		//для string надо обернуть в кавычки
		bool stringValue = false;
		// A null value becomes an empty JSON string, so the output never has a bare empty value.
		if (value == null)
		{
			result = string.Empty;
			//чтобы из-за значение не было форматированным, но пустым
			stringValue = true; 
		}
		else if (type == HttpEventDataType.VarChar)
		{
			result = new string((char[]) value);
			stringValue = true;
		}
		else if (type == HttpEventDataType.Blob)
		{
			result = BlobFormatter.ToHex((byte[]) value);
			stringValue = true;
		}
		else if (type == HttpEventDataType.String)
		{
			result = (string) value;
			stringValue = true;
		}
		else if (type == HttpEventDataType.EnumCollection)
		{
			var enumFlagsString = new List<string>();
			var fieldEnum = Enum.GetValues(enumType);
			//Перебираем каждый элемент енума
			foreach (object enumValue in fieldEnum)
			{
				//Если значение поля совпадает с этим элементом
				if ((int) enumValue == (int) value)
					//то запомним строку этого енума
					enumFlagsString.Add(enumValue.ToString());
			}
			result = JsonHelper.Format(enumFlagsString.ToArray());
		}
		else if (type == HttpEventDataType.Unknow)
		{
			result = value.ToString();
			stringValue = true;
		}
		else
		{
			result = JsonHelper.Format(value);
		}

		// Quoting and escaping for the string-like results are done once here.
		if (stringValue)
			result = JsonConvert.ToString(result);

		return result;
	}
}
