/*
 * Name-value pair read from XML attributes, as in a message's Source and Data lists.
 */
using System.Xml.Serialization;

[XmlRoot(ElementName = "SimpleItem")]
public class SimpleItem
{
    [XmlAttribute(AttributeName = "Name")]
    public string Name { get; set; }

    [XmlAttribute(AttributeName = "Value")]
    public string Value { get; set; }
}
