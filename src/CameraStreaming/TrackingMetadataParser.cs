/*
 * Turns tracking metadata XML into a list of CameraBuiltInTrackingMetadataEvent, one for each
 * Object element at any depth under the container. For each object it reads the ObjectId
 * attribute, every Point descendant as the outline, and the first CenterOfGravity. It takes the
 * type from the first ClassCandidate and the subtype from the first OtherTypes element. Missing
 * parts fall back to an empty point or a None type rather than dropping the object. Coordinates
 * are converted from a -1..1 range to a 0..1 range with y flipped.
 */
using System;
using System.Collections.Generic;
using Basic.Device.Analysts.TrackingMetadata;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using System.Drawing;
using StreamHelpers;
using Basic.Device.Misc;

namespace CameraStreaming
{
    internal static class TrackingMetadataParser
    {
        public static List<CameraBuiltInTrackingMetadataEvent> ParseTrackingEvents (XContainer container)
        {
            List<CameraBuiltInTrackingMetadataEvent> list = new List<CameraBuiltInTrackingMetadataEvent>();
            // A null container gives an empty list instead of an exception.
            if(container==null)
            {
                return list;
            }
            List<XElement> objects = container.Descendants( (XName) "Object" ).ToList();
            foreach (XElement item in objects)
            {
                // A missing ObjectId passes null to Convert.ToInt32, which returns 0. Non-numeric
                // text throws FormatException.
                int id = Convert.ToInt32(item.Attribute((XName)"ObjectId")?.Value);
                List<PointF> points = ParsePoints(item);
                PointF cog = ParseCenterOfGravity(item);
                TrackingObjectType type = ParseObjectType(item);
                TrackingObjectSubType subType = ParseObjectSubType(item);
                CameraBuiltInTrackingMetadataEvent cameraBuiltInTrackingMetadataEvent = new CameraBuiltInTrackingMetadataEvent(id, type, subType, cog, points);
                list.Add(cameraBuiltInTrackingMetadataEvent);
            }
            return list;
        }
        private static List<PointF> ParsePoints (XContainer container)
        {
            List<PointF> list = new List<PointF>();
            // Descendants finds Point elements at any depth under the object, in document order.
            IEnumerable<PointF> collection = container.Descendants((XName)"Point").Select(ParsePoint);
            list.AddRange(collection);
            return list;
        }
        private static PointF ParseCenterOfGravity (XContainer container)
        {
            XElement xElement = container.Descendants((XName)"CenterOfGravity").FirstOrDefault();
            if (xElement == null)
            {
                return PointF.Empty;
            }

            return ParsePoint(xElement);
        }
        private static TrackingObjectType ParseObjectType (XContainer container)
        {
            // Only the first ClassCandidate is read, whatever other candidates follow it.
            XElement xElement = container.Descendants((XName)"ClassCandidate").FirstOrDefault()?.Element((XName)"Type");
            if (xElement == null)
            {
                return TrackingObjectType.None;
            }
            string value = xElement.Value;
            // The checks are case-sensitive substring matches in this order, so a value such as
            // "person_group" still counts as Person.
            if (value.Contains("person"))
            {
                return TrackingObjectType.Person;
            }
            if (value.Contains("human"))
            {
                return TrackingObjectType.Person;
            }
            if (value.Contains("vehical"))
            {
                return TrackingObjectType.Vehicle;
            }
            return TrackingObjectType.None;
        }
        private static TrackingObjectSubType ParseObjectSubType (XContainer container)
        {
            XElement xElement = container.Descendants((XName)"OtherTypes").FirstOrDefault();
            if (xElement?.Element((XName)"Type") == null)
            {
                return TrackingObjectSubType.None;
            }
            // Matches on the Type child only, so text from other child elements does not count.
            string value = xElement.Element((XName)"Type").Value;
            // The first matching substring wins, checked in the order car, bike, truck.
            if (value.Contains("car"))
            {
                return TrackingObjectSubType.Car;
            }
            if (value.Contains("bike"))
            {
                return TrackingObjectSubType.Bike;
            }
            if (value.Contains("truck"))
            {
                return TrackingObjectSubType.Truck;
            }
            return TrackingObjectSubType.None;
        }
        private static PointF ParsePoint (XElement element)
        {
            string xText = element.Attribute((XName)"x")?.Value;
            string yText = element.Attribute((XName)"y")?.Value;
            if (xText == null || yText == null)
            {
                return PointF.Empty;
            }
            // The invariant culture keeps "0.5" parsing the same on machines that use a comma as
            // the decimal separator.
            float x = float.Parse(xText, CultureInfo.InvariantCulture);
            float y = float.Parse(yText, CultureInfo.InvariantCulture);
            // x in -1..1 maps to 0..1 and y is flipped: x 0.5 gives 0.75, y 0.5 gives 0.25, and y
            // -1 gives 1.
            float normalizedX = (1.0f + x) / 2.0f;
            float normalizedY = 1.0f - (1.0f + y) / 2.0f;
            return new PointF(normalizedX, normalizedY);
        }
    }
}
