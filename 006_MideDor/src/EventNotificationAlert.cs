/*
 * Maps an EventNotificationAlert XML element for XmlSerializer. Each child value maps to a string
 * property, and the nested DetectionRegionList maps to its own type. The version and xmlns values
 * come from attributes. No value is parsed here, so dates, ports and counts stay exactly as the
 * camera sent them.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Результат от Камеры
/// </summary>
[XmlRoot(ElementName = "EventNotificationAlert")]
public class EventNotificationAlert
{
    /// <summary>
    /// XmlAnyElement collects every child element with no matching property, so unexpected alert
    /// fields are kept here for inspection.
    /// </summary>
    [XmlAnyElement]
    public XmlElement[] AnyElements;

    [XmlElement(ElementName = "ipAddress")]
    public String IpAddress { get; set; }
    [XmlElement(ElementName = "portNo")]
    public String PortNo { get; set; }
    [XmlElement(ElementName = "protocol")]
    public String Protocol { get; set; }
    [XmlElement(ElementName = "macAddress")]
    public String MacAddress { get; set; }
    [XmlElement(ElementName = "channelID")]
    public String ChannelId { get; set; }
    /// <summary>
    /// The dateTime value is stored as the raw text, so callers must parse it themselves.
    /// </summary>
    [XmlElement(ElementName = "dateTime")]
    public String DateTime { get; set; }
    [XmlElement(ElementName = "activePostCount")]
    public String ActivePostCount { get; set; }
    [XmlElement(ElementName = "eventType")]
    public String EventType { get; set; }
    [XmlElement(ElementName = "eventState")]
    public String EventState { get; set; }
    [XmlElement(ElementName = "eventDescription")]
    public String EventDescription { get; set; }
    [XmlElement(ElementName = "DetectionRegionList")]
    public DetectionRegionList DetectionRegions { get; set; }
    [XmlElement(ElementName = "channelName")]
    public String ChannelName { get; set; }

    [XmlAttribute(AttributeName = "version")]
    public String Version { get; set; }
    [XmlAttribute(AttributeName = "xmlns")]
    public String XmlNamespace { get; set; }
}
