/*
 * Turns an XML string into an object of type T with XmlSerializer, reading with namespace handling
 * turned off, DTDs ignored and no resolver for external resources.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ParsecPlugin.Onvif.EventsCoreService
{
    public class XmlHelper
    {
        public static T Deserialize<T>(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
                using (XmlTextReader xmlReader = new XmlTextReader(stringReader) { Namespaces = false, DtdProcessing = DtdProcessing.Ignore, XmlResolver = null })
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    return (T)serializer.Deserialize(xmlReader);
                }
        }
    }
}
