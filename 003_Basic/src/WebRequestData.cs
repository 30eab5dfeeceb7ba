/*
 * Holds a request body as bytes together with its content type. Text is encoded into bytes in the
 * constructor, and an XElement is serialized with an XML content type.
 */
using System.IO;
using System.Text;
using System.Xml.Linq;

public class WebRequestData
{
    private byte[] _message;
    /// <summary>
    /// Form-urlencoded is the default for every constructor except the XElement one.
    /// </summary>
    private string _contentType = "application/x-www-form-urlencoded";

    public string ContentType
    {
        get => _contentType;
        set => _contentType = value;
    }

    public byte[] Message
    {
        get => _message;
        set => _message = value;
    }

    /// <summary>
    /// An empty string encodes to a zero-length byte array, so Message is never null here.
    /// </summary>
    public WebRequestData() : this(string.Empty)
    {
    }

    public WebRequestData(byte[] message)
    {
        Message = message;
    }

    public WebRequestData(string message)
        : this(Encoding.UTF8.GetBytes(message))
    {
    }

    public WebRequestData(string message, Encoding encoding)
        : this(encoding.GetBytes(message))
    {
    }

    /// <summary>
    /// XElement.Save writes the XML declaration and content into the stream, and the bytes are
    /// taken once saving finishes.
    /// </summary>
    public WebRequestData(XElement element)
    {
        _contentType = "application/xml";
        var memoryStream = new MemoryStream();
        element.Save(memoryStream);
        Message = memoryStream.ToArray();
    }
}
