/*
 * The AbsoluteHigh element, read into ThermalRuleInfo.AbsoluteHigh. Elevation, azimuth and zoom
 * stay as strings, so deserialization does no numeric parsing.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName="AbsoluteHigh", Namespace="http://www.veldedor.com/ver20/XMLSchema")]
public class AbsoluteHighPosition { 

    [XmlElement(ElementName="elevation", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public string Elevation { get; set; } 

    [XmlElement(ElementName="azimuth", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public string Azimuth { get; set; } 

    [XmlElement(ElementName="absoluteZoom", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public string AbsoluteZoom { get; set; } 
}
