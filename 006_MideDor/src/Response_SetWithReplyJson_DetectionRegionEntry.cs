/*
 * Maps a DetectionRegionList that holds one DetectionRegionEntry. The entry's region id,
 * sensitivity and coordinate list are read as strings. Unknown children are kept in AnyElements on
 * both types.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Область детекции
/// </summary>
[XmlRoot(ElementName = "DetectionRegionEntry")]
public class DetectionRegionEntry
{
    [XmlAnyElement]
    public XmlElement[] AnyElements;

    [XmlElement(ElementName = "regionID")]
    public String RegionId { get; set; }
    [XmlElement(ElementName = "sensitivityLevel")]
    public String SensitivityLevel { get; set; }
    [XmlElement(ElementName = "RegionCoordinatesList")]
    public RegionCoordinatesList2 RegionCoordinatesList { get; set; }
}

/// <summary>
/// Область детекции
/// </summary>
[XmlRoot(ElementName = "DetectionRegionList")]
public class DetectionRegionList
{
    [XmlAnyElement]
    public XmlElement[] AnyElements;

    /// <summary>
    /// This is a single property, not a list, so it holds one entry.
    /// </summary>
    [XmlElement(ElementName = "DetectionRegionEntry")]
    public DetectionRegionEntry RegionEntry { get; set; }
}
