/*
 * Maps a LineItem XML element to unparsed string settings plus a nested CoordinatesList of points.
 */
using System;
using System.Xml.Serialization;

/// <summary>
/// Элемент тела
/// </summary>
[XmlRoot(ElementName = "LineItem")]
class LineItem
{
    [XmlElement(ElementName = "id")]
    public String Id { get; set; }
    [XmlElement(ElementName = "enabled")]
    public String Enabled { get; set; }
    [XmlElement(ElementName = "sensitivityLevel")]
    public String SensitivityLevel { get; set; }
    [XmlElement(ElementName = "directionSensitivity")]
    public String DirectionSensitivity { get; set; }
    /// <summary>
    /// The CoordinatesList element holds repeated Coordinates children, one for each point, with x
    /// and y kept as strings.
    /// </summary>
    [XmlElement(ElementName = "CoordinatesList")]
    public CoordinatesList PointCoordinates { get; set; }
    [XmlElement(ElementName = "detectionTarget")]
    public String DetectionTarget { get; set; }
}
