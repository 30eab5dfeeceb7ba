/*
 * Declares one method that receives an XML document and a node within it.
 */
using System.Xml;

public interface IXmlSectionInitializer
{
    void LoadChannels(XmlDocument doc, XmlNode node);
}
