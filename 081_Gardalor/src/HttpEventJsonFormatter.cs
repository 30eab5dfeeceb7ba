using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Gardalor.ClientServer.HttpApi;
using Gardalor.Config;

// ReSharper disable once CheckNamespace
internal class HttpEventJsonFormatter
{
    /// <summary>
    /// Only events with this description id also get the legacy Numberplate key.
    /// </summary>
    private static readonly Guid NumberplateEventId = Guid.Parse("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

    /// <summary>
    /// Читатель конфигурации каналов для преобразования индентификаторов каналов в имена.
    /// </summary>
    private readonly IChannelsConfigReader _channelsConfigReader;

    /// <summary>
    /// В предыдущей реализации формат JSON в HTTP API совпадал с форматом в протоколе клиент-сервер.
    /// Формат даты и чисел зависел от локали - что плохо для стандарта. Поэтому прежде чем 
    /// отказаться от использования CultureInfo.CurrentCulture на клиенте, нам нужно явно указать
    /// локаль перед преобразованием данных. 
    /// </summary>
    private readonly CultureInfo _formatCulture =
        CultureInfo.GetCultureInfo("ru-RU");

    public HttpEventJsonFormatter(IChannelsConfigReader channelsConfigReader)
    {
        _channelsConfigReader = channelsConfigReader;
    }

    /// <summary>
    /// Сериализует событие в строку формата JSON
    /// </summary>
    public string SerializeEvent(EventSerializationContext context)
    {
        // An overridden id, when given, replaces the description GUID in the EventId key, but the
        // Numberplate check below still uses the description GUID.
        Guid eventId = context.OverriddenEventId ?? context.EventDescription.GUID;

        var json = new StringBuilder();

        json.Append("{");

        // Получаем описания сведений об описании события в формате HTTP API
        ICollection<HttpEventField> defaultDescriptions =
            HttpEventDescriptionBuilder.ConstructDefaultDescriptions(context, eventId, _channelsConfigReader);

        // Получаем описания сведений, относящихся к самому событию в формате HTTP API
        ICollection<HttpEventField> eventDescriptions =
            HttpEventDescriptionBuilder.Extract(context.RawEvent);

        // Объединяем описания в одну строку, разделяя их запятыми
        AppendDescriptions(defaultDescriptions, json);

        // The default list is never empty, so a comma is needed only when event-specific fields
        // follow.
        if (eventDescriptions.Count != 0)
        {
            json.Append(',');
        }

        AppendDescriptions(eventDescriptions, json);

        if (context.EventDescription.GUID == NumberplateEventId)
        {
            HttpEventField compatibilityDescription =
                HttpEventDescriptionBuilder.ConstructCompatibilityDescription(context.RawEvent, context.EventDescription);

            // This comma relies on the default list never being empty, so something always comes
            // before it.
            json.Append(',');

            AppendDescription(compatibilityDescription, json);
        }

        json.Append("\r\n}");

        return json.ToString();
    }

    /// <summary>
    /// Сериализует описание сведения заданного события о в строку
    /// </summary>
    private void AppendDescription(HttpEventField description, StringBuilder json)
    {
        string name = description.Name;

        string value = GetValueString(description);

        // Formatting under the fixed culture keeps number and date output the same whatever the
        // server locale is.
        json.AppendFormat(_formatCulture, "\r\n\t\"{0}\" : {1}", name, value);
    }

    /// <summary>
    /// Сериализует в строку описания сведений заданного события
    /// </summary>
    private void AppendDescriptions(ICollection<HttpEventField> descriptions, StringBuilder json)
    {
        if (descriptions.Count == 0)
        {
            return;
        }

        // Every item except the last is followed by a comma, so no trailing comma is left before
        // the closing brace.
        for (var index = 0; index < descriptions.Count - 1; index++)
        {
            HttpEventField description = descriptions.ElementAt(index);

            AppendDescription(description, json);

            json.Append(',');
        }

        HttpEventField lastDescription = descriptions.ElementAt(descriptions.Count - 1);

        AppendDescription(lastDescription, json);
    }

    /// <summary>
    /// Получает значение сведения события, хранящегося в описании сведения заданного события - по типу данных хранимого значения - в виде строки
    /// </summary>
    private static string GetValueString(HttpEventField description)
    {
        object value = description.Value;

        HttpEventDataType dataType = description.DataType;

        Type valueType = description.ValueType;

        string result;

        bool shouldQuote = false;

        if (dataType == HttpEventDataType.VarChar)
        {
            result = new string((char[]) value);

            shouldQuote = true;
        }

        else if (dataType == HttpEventDataType.Blob)
        {
            result = BlobEncoder._6QQd1B5IU7So1X3P1Qv2NTwZo0((byte[]) value);

            shouldQuote = true;
        }

        else if (dataType == HttpEventDataType.String)
        {
            result = (string) value;

            shouldQuote = true;
        }

        else if (dataType == HttpEventDataType.EnumCollection)
        {
            var collection = new List<string>();
            var values = value as List<Int32>;

            // Lists every member of the enum that is present: for a list, each value it holds; for
            // a single int, the member equal to it, e.g. 2 gives the name of the member whose
            // value is 2.
            foreach (object val in Enum.GetValues(valueType))
            {
                if (values != null ? values.Contains((Int32) val) : (Int32) val == (Int32) value)
                {
                    collection.Add(val.ToString());
                }
            }

            result = JsonSerializer._qPPJHtGlnxUbkfZIIkoz27btTon(collection.ToArray());
        }

        else if (dataType == HttpEventDataType.Primitive)
        {
            // Primitives are written as quoted strings, so true becomes "True" and numbers are
            // quoted in their culture-dependent text.
            result = value.ToString();
            shouldQuote = true;
        }

        else
        {
            result = JsonSerializer._qPPJHtGlnxUbkfZIIkoz27btTon(value);
        }

        // Only text-like values are escaped and quoted here; enum lists and other types come from
        // the serializer already as JSON.
        if (shouldQuote)
            result = "\"" + EscapeJsonString(result) + "\"";

        return result;
    }

    /// <summary>
    /// Экранирует символы строки для записи внутри строкового литерала JSON
    /// </summary>
    private static string EscapeJsonString(string text)
    {
        // Null is returned unchanged, so a null String value ends up as two quotes with nothing
        // between them.
        if (string.IsNullOrEmpty(text))
            return text;

        var escaped = new StringBuilder(text.Length);

        foreach (char c in text)
        {
            switch (c)
            {
                case '"': escaped.Append("\\\""); break;
                case '\\': escaped.Append("\\\\"); break;
                case '\n': escaped.Append("\\n"); break;
                case '\r': escaped.Append("\\r"); break;
                case '\t': escaped.Append("\\t"); break;
                default:
                    if (c < ' ' || c == '\u2028' || c == '\u2029')
                        escaped.Append("\\u").Append(((int) c).ToString("x4", CultureInfo.InvariantCulture));
                    else
                        escaped.Append(c);
                    break;
            }
        }

        return escaped.ToString();
    }
}
