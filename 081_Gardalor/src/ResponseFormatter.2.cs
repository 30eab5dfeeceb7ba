/*
 * Base for response formatters: each subclass turns an object into text and reports a MIME type,
 * and CreateFor picks one from the request parameters.
 */
using System.Collections.Generic;

public abstract class ResponseFormatter
{
    /// <summary>
    /// Формат выдачи данных
    /// </summary>
    /// <param name="obj">Объект для выдачи.</param>
    public abstract string FormatResponse(object obj);
    public abstract string MimeType { get; }

    /// <summary>
    /// Chooses by the responsetype parameter, ignoring case: json gives JsonResponseFormatter,
    /// jsonp gives JsonpResponseFormatter, and a missing or other value gives XmlResponseFormatter.
    /// </summary>
    public static ResponseFormatter CreateFor(Dictionary<string, string> parameters)
    {
        string type;

        if (parameters.TryGetValue("responsetype", out type) && type.ToLowerInvariant() == "json")
        {
            return new JsonResponseFormatter();
        }

        if (parameters.TryGetValue("responsetype", out type) && type.ToLower() == "jsonp")
        {
            return new JsonpResponseFormatter();
        }

        // XML по умолчанию.
        return new XmlResponseFormatter();
    }
}
