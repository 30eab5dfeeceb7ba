/*
 * Deserializes a plate poll reply into a PlateList with namespace processing and external
 * resolution turned off, creating a new serializer on each call; malformed XML throws rather than
 * yielding a result.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

internal static class PlateListParser
{
    public static PlateList ParsePlateList(string response)
    {
        using (var stringReader = new StringReader(response))
        using (var xmlReader = new XmlTextReader(stringReader) { Namespaces = false, XmlResolver = null })
        {
            var serializer = new XmlSerializer(typeof(PlateList));
            return (PlateList)serializer.Deserialize(xmlReader);
        }
    }
}
