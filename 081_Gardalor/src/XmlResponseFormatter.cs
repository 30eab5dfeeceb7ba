/*
 * Serializes an object with XmlSerializer into indented text, using two-space indents and CRLF
 * line breaks, and reports text/xml; a null object gives an empty string.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;


class XmlResponseFormatter : ResponseFormatter
{
    public override string FormatResponse(object obj)
    {
        if (obj == null)
            return string.Empty;

        XmlWriterSettings settings = new XmlWriterSettings();
        settings.Indent = true;
        settings.IndentChars = "  ";
        settings.NewLineChars = "\r\n";
        settings.Encoding = Encoding.UTF8;

        // The serializer is built for the runtime type, so a derived object is written with its
        // own members.
        XmlSerializer serializer = new XmlSerializer(obj.GetType());

        StringBuilder sb = new StringBuilder();

        using (XmlWriter writer = XmlWriter.Create(sb, settings))
        {
            serializer.Serialize(writer, obj);
        }
        
        return sb.ToString();
    }

    public override string MimeType
    {
        get
        {
            return "text/xml";
        }
    }
}
