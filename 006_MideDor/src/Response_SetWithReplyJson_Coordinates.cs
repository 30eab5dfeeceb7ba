/*
 * Maps single points and point lists. CoordinatesList gathers each repeated Coordinates child into
 * CoordinateItems in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Положение точки
/// </summary>
[XmlRoot(ElementName = "Coordinates")]
class Coordinates
{
    [XmlElement(ElementName = "positionX")]
    public String PositionX { get; set; }
    [XmlElement(ElementName = "positionY")]
    public String PositionY { get; set; }
}

/// <summary>
/// Список точек
/// </summary>
[XmlRoot(ElementName = "CoordinatesList")]
class CoordinatesList
{
    /// <summary>
    /// Coordinates elements sit directly under CoordinatesList, with no wrapper element.
    /// </summary>
    [XmlElement(ElementName = "Coordinates")]
    public List<Coordinates> CoordinateItems { get; set; }
}
