/*
 * Declares a single callback for filling an XML node within a document.
 */
using System.Xml;

public interface IOptionsPopulator
{
	void Populate(XmlDocument document, XmlNode node);
}
