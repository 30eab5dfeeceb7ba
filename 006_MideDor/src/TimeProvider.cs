/*
 * Reads the camera's time reply and turns its timeZone text into a fixed-offset TimeZoneInfo; if
 * the text doesn't match the pattern, the machine's local zone is returned instead.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

internal static class CameraTimeZoneParser
{
    private static readonly Regex TimeZoneRegex
        = new Regex(@"CST[\s+]?(?<time>-?\d{1,2}:\d\d:\d\d)");

    public static TimeZoneInfo ParseTimeZone(string response)
    {
        using (var stringReader = new StringReader(response))
        using (var xmlReader = new XmlTextReader(stringReader) { Namespaces = false, XmlResolver = null })
        {
            var serializer = new XmlSerializer(typeof(CameraTime));
            var cameraTime = (CameraTime)serializer.Deserialize(xmlReader);
            var match = TimeZoneRegex.Match(cameraTime.TimeZoneOffset);
            if (!match.Success)
            {
                return TimeZoneInfo.Local;
            }
            var time = match.Groups["time"].Value;
            // The sign is flipped: "CST-8:00:00" captures -8:00:00 and gives a zone of UTC+8,
            // while "CST+5:00:00" gives UTC-5.
            var offset = -TimeSpan.ParseExact(time, "c", System.Globalization.CultureInfo.InvariantCulture);
            // The custom zone has no daylight rules, so every conversion uses this single offset.
            var timeZone = TimeZoneInfo.CreateCustomTimeZone("VeldeDor camera time zone", offset, string.Empty, string.Empty);
            return timeZone;
        }
    }
}

[XmlRoot(ElementName = "Time")]
public class CameraTime
{
    [XmlElement("timeMode")]
    public string TimeMode;

    [XmlElement("localTime")]
    public string LocalTime;

    [XmlElement("timeZone")]
    public string TimeZoneOffset;
}
