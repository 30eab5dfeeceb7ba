using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// One WS-Notification message: a topic string and the wrapped ONVIF message, with catch-all arrays
/// so unknown attributes and elements are kept rather than dropped.
/// </summary>
[XmlRoot(ElementName = "NotificationMessage", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
public class NotificationMessage
{
    [XmlElement(ElementName = "Topic")]
    public string Topic { get; set; }

    [XmlElement(ElementName = "Message")]
    public MessageWrapper Message { get; set; }

    [XmlAnyAttribute]
    public XmlAttribute[] ExtraAttributes { get; set; }

    [XmlAnyElement]
    public XmlElement[] ExtraElements { get; set; }
}
