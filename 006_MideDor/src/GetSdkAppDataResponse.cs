/*
 * XML shapes for the camera's app data reply: a root holding a Data element, which holds event
 * elements with time, plate, country, colour id and type id.
 */
using System.Xml;
using System.Xml.Serialization;

[XmlRoot("Response_GetSDK_APP_DATA")]
public class GetSdkAppDataResponse
{
    [XmlElement("Data")]
    public AppDataPayload Data;
    /// <summary>
    /// Unmapped child elements are collected here instead of being dropped.
    /// </summary>
    [XmlAnyElement]
    public XmlElement[] AnyElements;
}

[XmlRoot("Data")]
public class AppDataPayload
{
    [XmlElement("event")]
    public PlateEventXml[] Events;
    [XmlAnyElement]
    public XmlElement[] AnyElements;
}

[XmlRoot("event")]
public class PlateEventXml
{
    /// <summary>
    /// TS holds Unix seconds as a long; PlateEventParser converts it to a UTC time.
    /// </summary>
    [XmlElement("TS")]
    public long Timestamp;
    [XmlElement("LPR")]
    public string PlateNumber;
    [XmlElement("COUNTRY")]
    public string Country;
    [XmlElement("COLOR_ID")]
    public int ColorId;
    [XmlElement("TYPE_ID")]
    public int VehicleTypeId;
    [XmlAnyElement]
    public XmlElement[] AnyElements;
}
