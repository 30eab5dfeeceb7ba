/*
 * Maps the vehicle detection Configuration reply; VehicleDetectConfigParser reads only Dir from
 * it, and elements with no mapping land in AnyElements.
 */
using System.Xml.Serialization;

[XmlRoot("Configuration")]
public class PictureStorageConfig
{
    [XmlElement("needAuth")]
    public bool NeedAuth;

    [XmlElement("dir")]
    public string Dir;

    [XmlElement("picTime")]
    public string PicTime;

    [XmlElement("picDisplay")]
    public bool PicDisplay;

    [XmlElement("countryDisplay")]
    public bool CountryDisplay;

    [XmlAnyElement]
    public System.Xml.XmlElement[] AnyElements;
}
