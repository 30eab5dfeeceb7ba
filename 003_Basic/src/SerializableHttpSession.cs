/*
 * Pairs a response stream with its headers and parsing settings, and writes the headers and
 * settings to XML and reads them back. The stream itself is never serialized. WriteXml emits a
 * SerializableDictionary copy of the headers followed by an HttpParserSettings element. ReadXml
 * expects exactly that order and converts the dictionary back to a plain Dictionary.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Basic.Data;
using Basic.Protocols.Http;

/// <summary>
/// Http-сессия, которую можно сериализовать в XML
/// </summary>
public class SerializableHttpSession : StreamWrapper, IXmlSerializable
{
    private Dictionary<string, string> _headers;
    private HttpParserSettings _clientSettings;

    /// <summary>
    /// Заголовки ответа
    /// </summary>
    public Dictionary<string, string> Headers
    {
        get { return _headers; }
        set { _headers = value; }
    }

    /// <summary>
    /// Параметры разбора http
    /// </summary>
    public HttpParserSettings Settings
    {
        get { return _clientSettings; }
        set { _clientSettings = value; }
    }

    public SerializableHttpSession()
    {
    }

    public SerializableHttpSession(System.IO.Stream stream, Dictionary<string, string> headers, HttpParserSettings settings = null)
        : base(stream)
    {
        Headers = headers;
        Settings = settings;
    }

    /// <summary>
    /// Возвращает схему xml-сериализации словаря
    /// </summary>
    /// <returns></returns>
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        // Returning null is the usual IXmlSerializable answer when no schema is supplied.
        return null;
    }

    /// <summary>
    /// Выполняет десериализацию из xml
    /// </summary>
    /// <param name="reader"></param>
    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Steps past the start of the wrapper element written by the outer serializer, so the next
        // node is the headers element.
        reader.Read();

        var headersSerializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
        var headers = (SerializableDictionary<string, string>)headersSerializer.Deserialize(reader);

        Headers = new Dictionary<string, string>();
        foreach (var item in headers)
            Headers.Add(item.Key, item.Value);

        var requestSettingsSerializer = new XmlSerializer(typeof(HttpParserSettings));
        Settings = (HttpParserSettings)requestSettingsSerializer.Deserialize(reader);

        // Consumes the wrapper's end element so the reader is left after this object, as
        // IXmlSerializable readers must do.
        reader.ReadEndElement();
    }

    /// <summary>
    /// Выполняет сериализацию в xml
    /// </summary>
    /// <param name="writer"></param>
    public void WriteXml(System.Xml.XmlWriter writer)
    {
        // XmlSerializer can't handle a plain Dictionary, so the headers are copied into a
        // SerializableDictionary first.
        var headers = new SerializableDictionary<string, string>();
        foreach (var item in Headers)
            headers.Add(item.Key, item.Value);

        var headersSerializer = new XmlSerializer(typeof(SerializableDictionary<string, string>));
        headersSerializer.Serialize(writer, headers);

        var requestSettingsSerializer = new XmlSerializer(typeof (HttpParserSettings));
        requestSettingsSerializer.Serialize(writer, Settings);
    }
}
