/*
 * XmlSerializer bindings for plate alert documents: an EventNotificationAlert root with a dateTime
 * string and an ANPR section holding plate, line, direction, confidence level and pilotsafebelt
 * fields.
 */
#pragma warning disable 1591

using System.Xml.Serialization;

[XmlRoot(ElementName = "ANPR")]
public class AnprData
{
	[XmlElement("licensePlate")]
	public string LicensePlate;
	[XmlElement("line")]
	public int Line;
	[XmlElement("direction")]
	public string Direction;
	[XmlElement("confidenceLevel")]
	public int ConfidenceLevel;
	[XmlElement("pilotsafebelt")]
	public string PilotSafeBelt;
	/// <summary>
	/// Collects child elements that have no mapped field, so they are kept rather than dropped.
	/// </summary>
	[XmlAnyElement]
	public System.Xml.XmlElement[] AnyElements;
}

[XmlRoot(ElementName = "EventNotificationAlert")]
public class EventNotificationAlert3
{
	/// <summary>
	/// Required because the reader runs with namespaces off, which delivers xmlns as a plain
	/// attribute.
	/// </summary>
	[XmlAttribute(AttributeName = "xmlns")]
	public string XmlNamespace;
	[XmlElement(ElementName = "dateTime")]
	public string EventDateTime;
	[XmlElement(ElementName = "ANPR")]
	public AnprData Anpr;
	[XmlAnyElement]
	public System.Xml.XmlElement[] AnyElements;
}

#pragma warning restore 1591
