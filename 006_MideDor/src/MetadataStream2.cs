/*
 * Root MetadataStream element; its Event leads to notification messages and their rule messages.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName = "MetadataStream", Namespace = "http://www.onvif.org/ver10/schema")]
public class MetadataStream2
{
    [XmlElement(ElementName = "Event")]
    public MetadataEventNotification Event { get; set; }
}
