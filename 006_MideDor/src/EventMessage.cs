/*
 * XML ONVIF message: a UtcTime attribute, Source and Data lists of name-value items, and catch-all
 * arrays that keep any unmapped attributes and elements.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlRoot(ElementName = "Message", Namespace = "http://www.onvif.org/ver10/schema")]
public class RuleEventMessage
{
    [XmlAttribute(AttributeName = "UtcTime")]
    public string UtcTime { get; set; }

    [XmlArray(ElementName = "Source")]
    public SimpleItem[] Source { get; set; }

    [XmlArray(ElementName = "Data")]
    public SimpleItem[] Data { get; set; }

    [XmlAnyAttribute]
    public XmlAttribute[] ExtraAttributes { get; set; }

    [XmlAnyElement]
    public XmlElement[] ExtraElements { get; set; }
}
