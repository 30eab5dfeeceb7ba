/*
 * Wraps one RegionCoordinates point and is read as ThermalRuleInfo.PeakPoint from the
 * MaximumTemperaturePoint element.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName="MaximumTemperaturePoint", Namespace="http://www.veldedor.com/ver20/XMLSchema")]
public class MaximumTemperaturePoint { 

    [XmlElement(ElementName="RegionCoordinates", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public RegionCoordinates3 Region { get; set; } 
}
