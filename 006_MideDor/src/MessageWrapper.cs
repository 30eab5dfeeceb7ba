/*
 * Outer Message element whose single inner ONVIF Message deserializes into RuleEventMessage.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName = "Message", Namespace = "http://www.onvif.org/ver10/schema")]
public class MessageWrapper
{
    [XmlElement(ElementName = "Message", Namespace = "http://www.onvif.org/ver10/schema")]
    public RuleEventMessage Message { get; set; }
}
