/*
 * Deserializes a config response string into an EventConfigRoot. Namespace handling is off, so
 * elements match by their literal names, and with no resolver, external DTDs and entities are not
 * fetched.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

internal static class XmlConfigReader
{
    /// <summary>
    /// Deserialize config response.
    /// </summary>
    /// <param name="responseString">Response</param>
    /// <returns>Config object.</returns>
    public static EventConfigRoot ReadConfig(string responseString)
    {
        using (var stringReader = new StringReader(responseString))
        using (var xmlReader = new XmlTextReader(stringReader))
        {
            xmlReader.Namespaces = false;
            xmlReader.XmlResolver = null;

            var xmlSer = new XmlSerializer(typeof(EventConfigRoot));
            return (EventConfigRoot)xmlSer.Deserialize(xmlReader);
        }
    }
}
