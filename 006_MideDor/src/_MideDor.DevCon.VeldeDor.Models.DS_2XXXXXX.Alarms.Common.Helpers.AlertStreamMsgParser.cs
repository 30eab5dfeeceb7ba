/*
 * Turns an alert XML string into one of three region events. The string is deserialized, its
 * detection-region coordinates are converted to relative points, and the eventType text picks the
 * event class. It returns false when the coordinate path is missing or the event type is not one
 * of the three handled. Exceptions from XML parsing or from int.Parse on a coordinate are not
 * caught and reach the caller.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using Basic.Device.Analysts.Events;
using System.Collections.Generic;

internal static class IntrusionEventParser
{
    public static bool TryParseEvent(string message, out CameraBuiltInIntrusionDetectionEvent detectionEvent)
    {
        // The out value stays null on every false return.
        detectionEvent = null;

        var alertInfo = Deserialize(message);

        // Each null-conditional step turns a missing level into null instead of an exception, so
        // any gap in the region path gives false.
        var fielddetectionRegion
            = alertInfo.DetectionRegions
                      ?.RegionEntry
                      ?.RegionCoordinatesList
                      ?.RegionCoordinates;
        if (fielddetectionRegion == null)
            return false;

        // Points are converted before the type is checked, so a non-integer coordinate throws even
        // for an event type that would be rejected.
        var rectPoints = ToRelativePoints(fielddetectionRegion);
        var eventState = alertInfo.EventType;
        // The variable is named for state but holds EventType. Matching is exact and
        // case-sensitive, and any other value leaves detectionEvent null.
        switch (eventState)
        {
            case "fielddetection":
                detectionEvent = new CameraBuiltInIntrusionDetectionEvent(rectPoints);
                break;

            case "regionEntrance":
                // The assignment compiles only because the entrance and exiting classes derive
                // from CameraBuiltInIntrusionDetectionEvent, so callers receive them through that
                // type.
                detectionEvent = new CameraBuiltInAreaEntranceEvent(rectPoints);
                break;

            case "regionExiting":
                detectionEvent = new CameraBuiltInAreaExitingEvent(rectPoints);
                break;
        }

        return detectionEvent != null;
    }

    /// <summary>
    /// The steps match EventXmlDeserializer.Deserialize: ampersands become spaces, namespaces are
    /// off and DTDs are ignored.
    /// </summary>
    private static EventNotificationAlert Deserialize(string message)
    {
        string sanitized = message.Replace('&', ' ');

        using (var stringReader = new System.IO.StringReader(sanitized))
        using (var xmlReader = new System.Xml.XmlTextReader(stringReader))
        {
            xmlReader.Namespaces = false;
            xmlReader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            var serializer = new XmlSerializer(typeof(EventNotificationAlert));
            var result = (EventNotificationAlert)serializer.Deserialize(xmlReader);

            return result;
        }
    }

    /// <summary>
    /// The points keep the input order, and an empty coordinate list gives an empty list, not
    /// failure.
    /// </summary>
    private static List<PointF> ToRelativePoints(IEnumerable<RegionCoordinates2> coordinates)
    {
        var points = new List<PointF>();
        foreach (var item in coordinates)
        {
            // 상대좌표
            var rawX = item.PositionX;
            var x = ToRelativeCoordinate(rawX);
            var rawY = item.PositionY;
            var y = ToRelativeCoordinate(rawY);

            PointF tmpPtF = new PointF(x, y);
            points.Add(tmpPtF);
        }

        return points;
    }

    private static float ToRelativeCoordinate(string value)
    {
        // Throws FormatException on non-integer text and OverflowException on values outside the
        // int range.
        int absolute = int.Parse(value);
        float relative 
            = (float)RangeMapper2
                    .ToTarget(absolute, 0, 1000, 0, 1); // 상대좌표

        return relative;
    }
}
