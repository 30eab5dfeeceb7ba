using System;
using System.Xml;

static class OnvifTimeParser
{
    public static DateTime ParseDateTimeOrDuration(string dateTimeString)
    {
        // Strings starting with "P" are xs:duration values relative to now; for example "PT30S"
        // gives UtcNow plus 30 seconds.
        if (dateTimeString.StartsWith("P"))
        {
            var delta = ParseDuration(dateTimeString);
            return DateTime.UtcNow + delta;
        }

        // handles situation where local time value is received - answer is in UTC time
        return XmlConvert.ToDateTime(dateTimeString, XmlDateTimeSerializationMode.Utc);
    }

    public static TimeSpan ParseDuration(string timeDeltaString)
    {
        return XmlConvert.ToTimeSpan(timeDeltaString);
    }
}
