/*
 * XML shapes for a plate poll reply: a Plates root holds repeated Plate elements, and each one
 * maps to a PlateInfo.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlRoot(ElementName = "Plate")]
public class PlateInfo
{
    [XmlElement("captureTime")]
    public string CaptureTime;

    [XmlElement("plateNumber")]
    public string PlateNumber;

    [XmlElement("picName")]
    public string PicName;

    [XmlElement("country")]
    public string Country;

    /// <summary>
    /// Parsed as an integer, so non-numeric lane text makes the whole reply fail to deserialize.
    /// </summary>
    [XmlElement("laneNo")]
    public int LaneNo;

    [XmlElement("direction")]
    public string Direction;

    [XmlElement("matchingResult")]
    public string MatchingResult;

    [XmlAnyElement]
    public XmlElement[] AnyElements;
}

[XmlRoot(ElementName = "Plates")]
public class PlateList
{
    /// <summary>
    /// Plate elements sit directly under the root with no wrapper element; HandlePlates treats a
    /// null array and an empty one alike.
    /// </summary>
    [XmlElement("Plate")]
    public PlateInfo[] Plates;

    [XmlAnyElement]
    public XmlElement[] AnyElements;
}
