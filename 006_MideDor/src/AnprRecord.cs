/*
 * Maps the ANPR element of an event notification onto public fields for XmlSerializer, with the
 * nested illegalInfo and vehicleInfo elements held in their own classes. A child element missing
 * from the input leaves its field at the default (0 or null). An int field whose element is
 * present but holds no whole number makes the whole deserialization throw. Elements with no
 * matching field are kept in AnyElements rather than dropped.
 */
using System.Xml;
using System.Xml.Serialization;

[System.Xml.Serialization.XmlRoot(ElementName = "ANPR")]
public class AnprRecord
{

	/// <summary>
	/// Read as a bare integer code; no mapping to a country name happens here.
	/// </summary>
	[System.Xml.Serialization.XmlElement("country")]
	public int Country;

	[System.Xml.Serialization.XmlElement("licensePlate")]
	public string LicensePlate;

	[System.Xml.Serialization.XmlElement("line")]
	public int LineNumber;

	[System.Xml.Serialization.XmlElement("confidenceLevel")]
	public int ConfidenceLevel;

	[System.Xml.Serialization.XmlElement("plateType")]
	public string PlateType;

	[System.Xml.Serialization.XmlElement("plateColor")]
	public string PlateColor;

	[System.Xml.Serialization.XmlElement("licenseBright")]
	public int LicenseBrightness;

	[System.Xml.Serialization.XmlElement("pilotsafebelt")]
	public string PilotSafeBelt;

	[System.Xml.Serialization.XmlElement("vicepilotsafebelt")]
	public string CoPilotSafeBelt;

	[System.Xml.Serialization.XmlElement("pilotsunvisor")]
	public string PilotSunVisor;

	[System.Xml.Serialization.XmlElement("vicepilotsunvisort")]
	public string CoPilotSunVisor;

	[System.Xml.Serialization.XmlElement("envprosign")]
	public string EnvProSign;

	[System.Xml.Serialization.XmlElement("dangmark")]
	public string DangerMark;

	[System.Xml.Serialization.XmlElement("uphone")]
	public string PhoneUse;

	[System.Xml.Serialization.XmlElement("pendant")]
	public string Pendant;

	[System.Xml.Serialization.XmlElement("tissueBox")]
	public string TissueBox;

	[System.Xml.Serialization.XmlElement("label")]
	public string Label;

	[System.Xml.Serialization.XmlElement("decoration")]
	public string Decoration;

	/// <summary>
	/// Kept as raw text; nothing here splits it per character.
	/// </summary>
	[System.Xml.Serialization.XmlElement("plateCharBelieve")]
	public string PlateCharConfidence;

	[System.Xml.Serialization.XmlElement("speedLimit")]
	public int SpeedLimit;

	/// <summary>
	/// Null when the element is absent; otherwise filled through the IllegalInfo mapping.
	/// </summary>
	[System.Xml.Serialization.XmlElement("illegalInfo")]
	public IllegalInfo IllegalDetails;

	[System.Xml.Serialization.XmlElement("vehicleType")]
	public string VehicleType;

	[System.Xml.Serialization.XmlElement("featurePicFileName")]
	public string FeaturePicFileName;

	[System.Xml.Serialization.XmlElement("detectDir")]
	public int DetectDirection;

	[System.Xml.Serialization.XmlElement("detectType")]
	public int DetectType;

	[System.Xml.Serialization.XmlElement("barrierGateCtrlType")]
	public int BarrierGateControlType;

	[System.Xml.Serialization.XmlElement("alarmDataType")]
	public int AlarmDataType;

	[System.Xml.Serialization.XmlElement("dwIllegalTime")]
	public int IllegalTime;

	[System.Xml.Serialization.XmlElement("vehicleInfo")]
	public VehicleInfo VehicleDetails;

	/// <summary>
	/// Collects every child element that matches none of the named fields above, so extra device
	/// output is kept instead of being lost.
	/// </summary>
	[System.Xml.Serialization.XmlAnyElement]
	public System.Xml.XmlElement[] AnyElements;
}
