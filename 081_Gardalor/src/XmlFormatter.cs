/*
 * Serializes a response object to indented XML text with XmlSerializer, placing it in a fixed
 * default namespace when the constructor flag is true.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

internal class XmlFormatter : ResponseFormatter {
    private static readonly UTF8Encoding Utf8NoBom = new UTF8Encoding(false);
    private const string DefaultNamespace = "http://www.brirarel.com";
    private readonly bool _addNamespace;

    public XmlFormatter(bool add_xmlns) {
        _addNamespace = add_xmlns;
    }

    public override string ContentType => "text/xml";

    /// <summary>
    /// Returns an empty string for null. Output uses two-space indentation, CRLF line breaks and
    /// UTF-8 without a byte order mark, so the returned text has no leading BOM character.
    /// </summary>
    public override string Format(object value) {
        if (value == null) {
            return string.Empty;
        }
        var settings = new XmlWriterSettings {
            Indent = true,
            IndentChars = "  ",
            NewLineChars = "\r\n",
            Encoding = Utf8NoBom
        };
        var defaultNamespace = (_addNamespace ? DefaultNamespace : string.Empty);
        var serializer = new XmlSerializer(value.GetType(), defaultNamespace);
        using (var ms = new MemoryStream())
        using (var xmlWriter = XmlWriter.Create(ms, settings)) {
            serializer.Serialize(xmlWriter, value);
            // GetBuffer returns the stream's whole internal array, which can be longer than the
            // written data, so decoding is limited to ms.Length bytes.
            var buffer = ms.GetBuffer();
            return Utf8NoBom.GetString(buffer, 0, (int)ms.Length);
        }
    }
}
