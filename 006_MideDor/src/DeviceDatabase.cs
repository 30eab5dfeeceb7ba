/*
 * XML root named DeviceDatabase whose LogicalInputs element is bound through
 * System.Xml.Serialization attributes.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName = "DeviceDatabase")]
public class DeviceDatabase
{
    private LogicalInputs _logicalInputs;

    [XmlElement(ElementName = "LogicalInputs")]
    public LogicalInputs LogicalInputs { get { return _logicalInputs; } set { _logicalInputs = value; } }
}
