/*
 * Maps an EventNotificationAlert root element onto public fields for XmlSerializer, with its ANPR
 * child parsed through AnprRecord. Every scalar element is kept as a string, so port number,
 * channel ID, post count and date-time are never converted here and cannot fail conversion.
 * Callers must parse them themselves.
 */
using System.Xml.Serialization;

[System.Xml.Serialization.XmlRoot(ElementName = "EventNotificationAlert")]
public class EventNotificationAlert2
{
	/// <summary>
	/// Bound as a plain attribute named xmlns; whether it gets filled depends on how the reader
	/// treats namespace declarations.
	/// </summary>
	[System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
	public string XmlNamespace;

	[System.Xml.Serialization.XmlElement(ElementName = "ipAddress")]
	public string IpAddress;

	[System.Xml.Serialization.XmlElement(ElementName = "portNo")]
	public string PortNumber;

	[System.Xml.Serialization.XmlElement(ElementName = "protocol")]
	public string Protocol;

	[System.Xml.Serialization.XmlElement(ElementName = "macAddress")]
	public string MacAddress;

	[System.Xml.Serialization.XmlElement(ElementName = "channelID")]
	public string ChannelId;

	[System.Xml.Serialization.XmlElement(ElementName = "dateTime")]
	public string EventDateTime;

	[System.Xml.Serialization.XmlElement(ElementName = "activePostCount")]
	public string ActivePostCount;

	[System.Xml.Serialization.XmlElement(ElementName = "eventType")]
	public string EventType;

	[System.Xml.Serialization.XmlElement(ElementName = "eventState")]
	public string EventState;

	[System.Xml.Serialization.XmlElement(ElementName = "eventDescription")]
	public string EventDescription;

	[System.Xml.Serialization.XmlElement(ElementName = "channelName")]
	public string ChannelName;

	[System.Xml.Serialization.XmlElement(ElementName = "ANPR")]
	public AnprRecord AnprData;

	[System.Xml.Serialization.XmlAttribute(AttributeName = "version")]
	public string Version;

	/// <summary>
	/// Unmatched child elements of the root land here instead of being lost.
	/// </summary>
	[System.Xml.Serialization.XmlAnyElement]
	public System.Xml.XmlElement[] AnyElements;
}
