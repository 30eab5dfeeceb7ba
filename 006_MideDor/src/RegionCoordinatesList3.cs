/*
 * Repeated RegionCoordinates elements are collected into Coordinates in document order. ParseXML
 * indexes entries 0 and 2, so a list of fewer than three points throws.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot(ElementName="RegionCoordinatesList", Namespace="http://www.veldedor.com/ver20/XMLSchema")]
public class RegionCoordinatesList3 { 

    [XmlElement(ElementName="RegionCoordinates", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public List<RegionCoordinates3> Coordinates { get; set; } 
}
