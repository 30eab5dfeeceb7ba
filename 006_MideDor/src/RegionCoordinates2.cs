/*
 * Maps a RegionCoordinates element to its positionX and positionY strings and keeps any other
 * child elements in AnyElements.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Положение точки
/// </summary>
[XmlRoot(ElementName = "RegionCoordinates")]
public class RegionCoordinates2
{
    [XmlAnyElement]
    public XmlElement[] AnyElements;

    [XmlElement(ElementName = "positionX")]
    public String PositionX { get; set; }
    [XmlElement(ElementName = "positionY")]
    public String PositionY { get; set; }
}
