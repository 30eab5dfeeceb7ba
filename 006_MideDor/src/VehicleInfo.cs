/*
 * Maps the vehicleInfo child of an ANPR record for XmlSerializer. Every field except color and
 * vehicleLogoRecog is an integer. Any of those elements present with non-numeric text makes the
 * whole deserialization throw, while absent ones stay 0. Unmatched children go to AnyElements.
 */
using System.Xml.Serialization;

[System.Xml.Serialization.XmlRoot(ElementName = "vehicleInfo")]
public class VehicleInfo
{

	[System.Xml.Serialization.XmlElement("index")]
	public int Index;

	[System.Xml.Serialization.XmlElement("vehicleType")]
	public int VehicleTypeCode;

	[System.Xml.Serialization.XmlElement("colorDepth")]
	public int ColorDepth;

	[System.Xml.Serialization.XmlElement("color")]
	public string Color;

	[System.Xml.Serialization.XmlElement("speed")]
	public int Speed;

	[System.Xml.Serialization.XmlElement("length")]
	public int Length;

	[System.Xml.Serialization.XmlElement("vehicleLogoRecog")]
	public string VehicleLogoRecognition;

	[System.Xml.Serialization.XmlElement("vehileSubLogoRecog")]
	public int SubLogoRecognition;

	[System.Xml.Serialization.XmlElement("vehileModel")]
	public int VehicleModel;

	[System.Xml.Serialization.XmlAnyElement]
	public System.Xml.XmlElement[] AnyElements;
}
