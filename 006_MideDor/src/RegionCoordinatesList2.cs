/*
 * Maps an XML root named RegionCoordinatesList with repeated RegionCoordinates children. Any other
 * child elements are kept in AnyElements, so they survive deserialization.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

[XmlRoot(ElementName = "RegionCoordinatesList")]
public class RegionCoordinatesList2
{
    private List<RegionCoordinates2> _regionCoordinates;

	[XmlElement(ElementName = "RegionCoordinates")]
	public List<RegionCoordinates2> RegionCoordinates
	{
	    get { return _regionCoordinates; }
	    set { _regionCoordinates = value; }
	}

    [XmlAnyElement]
	public XmlElement[] AnyElements;
}
