/*
 * Reads a camera app data XML reply into the array of plate event records under its Data element.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

internal class PlateEventDeserializer
{
    public static PlateEventXml[] DeserializeEvents(string xml)
    {
        using (StringReader stringReader = new StringReader(xml))
        {
            using (XmlTextReader xmlReader = new XmlTextReader(stringReader))
            {
                // Namespace handling is off and no resolver is set, so no external resources are
                // fetched while reading.
                xmlReader.Namespaces = false;
                xmlReader.XmlResolver = null;
                XmlSerializer serializer = new XmlSerializer(typeof(GetSdkAppDataResponse));
                // Malformed XML makes Deserialize throw, and the exception reaches the caller.
                var response = (GetSdkAppDataResponse)serializer.Deserialize(xmlReader);
                return response.Data.Events;
            }
        }
    }
}
