/*
 * Parses an alert message string into EventNotificationAlert with XmlSerializer. Each '&' is
 * replaced by a space first, and the reader runs with namespace processing off and DTDs ignored.
 */
using System.Xml.Serialization;

internal static class EventXmlDeserializer
{
    public static EventNotificationAlert Deserialize(string message)
    {
        // Replacing '&' keeps bare ampersands in device text from breaking the parse, but it also
        // turns real entities such as "&amp;" into plain text.
        string sanitized = message.Replace('&', ' ');

        using (var stringReader = new System.IO.StringReader(sanitized))
        using (var xmlReader = new System.Xml.XmlTextReader(stringReader))
        {
            // With namespaces off, element names are matched as written, so a default xmlns on the
            // root does not stop them binding to the un-namespaced mapping.
            xmlReader.Namespaces = false;
            xmlReader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            var serializer = new XmlSerializer(typeof(EventNotificationAlert));
            return (EventNotificationAlert)serializer.Deserialize(xmlReader);
        }
    }
}
