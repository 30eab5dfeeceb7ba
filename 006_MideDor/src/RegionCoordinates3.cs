/*
 * One X/Y point with double coordinates. ParseXML takes the first and third points of a list as
 * the corners of the alarm rectangle.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName="RegionCoordinates", Namespace="http://www.veldedor.com/ver20/XMLSchema")]
public class RegionCoordinates3 { 

    [XmlElement(ElementName="positionX", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public double PositionX { get; set; } 

    [XmlElement(ElementName="positionY", Namespace="http://www.veldedor.com/ver20/XMLSchema")] 
    public double PositionY { get; set; } 
}
