/*
 * Deserializes an ITCCap capability reply and reports only its vehicle detection flag.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

internal static class ItcCapabilityParser
{
    public static bool IsVehicleDetectionSupported(string response)
    {
        using (var stringReader = new StringReader(response))
        using (var xmlReader = new XmlTextReader(stringReader) { Namespaces = false, XmlResolver = null })
        {
            var serializer = new XmlSerializer(typeof(ItcCapability));
            var capability = (ItcCapability)serializer.Deserialize(xmlReader);
            return capability.IsSupportVehicleDetection;
        }
    }
}
