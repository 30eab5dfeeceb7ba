/*
 * Maps the root ITCCap element of a capability reply onto flags; any flag whose element the XML
 * lacks stays false, and elements with no mapping are collected in AnyElements.
 */
using System.Xml.Serialization;

[XmlRoot("ITCCap")]
public class ItcCapability
{
    [XmlElement("isSupportITC")]
    public bool IsSupportITC;

    [XmlElement("isSupportIllegalDictionary")]
    public bool IsSupportIllegalDictionary;

    [XmlElement("isSupportVehicleDetection")]
    public bool IsSupportVehicleDetection;

    /// <summary>
    /// The tag keeps its lowercase "licence" spelling, so the reply must use that exact spelling to
    /// bind.
    /// </summary>
    [XmlElement("isSupportlicencePlateAuditData")]
    public bool IsSupportLicencePlateAuditData;

    [XmlElement("isSupportSearchLPListAudit")]
    public bool IsSupportSearchLPListAudit;

    [XmlElement("isSupportHVTVehicleDetection")]
    public bool IsSupportHVTVehicleDetection;

    [XmlAnyElement]
    public System.Xml.XmlElement[] AnyElements;
}
