/*
 * Maps the illegalInfo child of an ANPR record for XmlSerializer. A non-numeric illegalCode makes
 * deserialization fail, and unknown children go to AnyElements.
 */
using System.Xml.Serialization;

[System.Xml.Serialization.XmlRoot(ElementName = "illegalInfo")]
public class IllegalInfo
{

	[System.Xml.Serialization.XmlElement("illegalCode")]
	public int IllegalCode;

	[System.Xml.Serialization.XmlElement("illegalName")]
	public string IllegalName;

	[System.Xml.Serialization.XmlElement("illegalDescription")]
	public string IllegalDescription;

	[System.Xml.Serialization.XmlAnyElement]
	public System.Xml.XmlElement[] AnyElements;
}
