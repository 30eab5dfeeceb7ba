/*
 * Holds an HTTP parsing mode and an optional body as plain read-write properties. Both
 * constructors default to HttpParserMode.Auto and a null body.
 */
using Basic.Protocols.Http;

/// <summary>
/// Параметры разбора http
/// </summary>
public class HttpParserSettings : HttpParserSettingsBase
{
    private HttpParserMode _parserMode;
    private byte[] _body;

    /// <summary>
    /// Режим разбора
    /// </summary>
    public HttpParserMode ParserMode
    {
        get { return _parserMode; }
        set { _parserMode = value; }
    }

    /// <summary>
    /// Тело запроса
    /// </summary>
    public byte[] Body
    {
        get { return _body; }
        set { _body = value; }
    }

    /// <summary>
    /// This parameterless form is what XmlSerializer needs when SerializableHttpSession
    /// deserializes this type.
    /// </summary>
    public HttpParserSettings()
    {
        Body = null;
        ParserMode = HttpParserMode.Auto;
    }

    public HttpParserSettings(HttpParserMode parserMode = HttpParserMode.Auto, byte[] body = null)
    {
        ParserMode = parserMode;
        Body = body;
    }
}
