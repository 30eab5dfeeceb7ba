/*
 * Parses two kinds of camera response. ParseMotionDetectionVersion loads an XML application list
 * and picks the newest VMD application that is running or idle. It returns ExternalMotionDetector
 * when the XML is invalid, has no root, or lists no such entry. ParsePVideoMotionDetectionMetadata
 * reads JSON profiles and turns each profile's trigger points into one MotionZone covering their
 * bounding box, mapped through RangeMapper2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

using Newtonsoft.Json.Linq;

using MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection;
using DetectionSettingsBase = MotionZone;

internal static class MotionDetectionParser2
{
    public static Axis_VideoMotionDetectionVersion ParseMotionDetectionVersion(string response)
    {
        XDocument document;
        try
        {
            // DTDs are skipped and no external resources are resolved while the response is
            // loaded.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(response), settings))
            {
                document = XDocument.Load(reader);
            }
        }
        catch (XmlException)
        {
            // Do not propagate, intended switch to external detector in case of invalid response
            Logger.Warn($"Failed to parse Video Motion Detection application data: \"{response}\"");
            return Axis_VideoMotionDetectionVersion.ExternalMotionDetector;
        }

        // A missing root yields null here. A root with no children gives an empty list, which the
        // extension below also maps to ExternalMotionDetector.
        var applications = document.Root?.Elements().ToList();
        if (applications == null)
        {
            return Axis_VideoMotionDetectionVersion.ExternalMotionDetector;
        }

        var motionDetectionVersion = applications.ParseVideoMotionDetectionVersion();
        return motionDetectionVersion;
    }

    /// <summary>
    /// Parse metadata (analitics message)
    /// </summary>
    /// <param name="metadata">SDP metadata (analitics message) to be parsed</param>
    /// <returns>List of active detection areas</returns>
    public static List<DetectionSettingsBase> ParsePVideoMotionDetectionMetadata(string metadata)
    {
        List<DetectionSettingsBase> detectionAreas = new List<DetectionSettingsBase>();

        if (string.IsNullOrEmpty(metadata))
        {
            return detectionAreas;
        }

        // Malformed JSON makes JObject.Parse throw, and that exception is not caught here.
        var mtJsonObject = JObject.Parse(metadata);
        var profiles = (JArray)mtJsonObject.SelectToken("data.profiles");

        // Go throug profiles; each profile = detection area
        foreach (var profile in profiles)
        {
            int uid = profile.Value<int>("uid");
            // A profile with no data in its first trigger, or with an empty point list, produces
            // no zone.
            var points = profile.SelectToken("triggers[0].data")?.ToList();
            if (points == null || points.Count == 0)
            {
                continue;
            }

            // Each point is a pair whose first value is x and last value is y. For points [-0.5,
            // 0.2] and [0.5, -0.4], the box spans x from -0.5 to 0.5 and y from -0.4 to 0.2.
            double maxX = points.Max(p => p.First.Value<double>());
            double maxY = points.Max(p => p.Last.Value<double>());
            double minX = points.Min(p => p.First.Value<double>());
            double minY = points.Min(p => p.Last.Value<double>());

            var rect = ConvertRelativeToAbsolute(minX, minY, maxX, maxY);

            // The profile's uid becomes the zone's first argument; the remaining values are the
            // same for every zone.
            var detectionArea = new DetectionSettingsBase(uid, rect.X, rect.Y, rect.Width, rect.Height, 1, 1, 50, true);
            detectionAreas.Add(detectionArea);
        }

        return detectionAreas;
    }

    private static Axis_VideoMotionDetectionVersion ParseVideoMotionDetectionVersion(this IEnumerable<XElement> series)
    {
        var versions = new List<System.Version>();

        foreach (var serieElement in series)
        {
            var nameAttribute = serieElement.Attribute("Name");
            var versionAttribute = serieElement.Attribute("Version");
            var statusAttribute = serieElement.Attribute("Status");

            var isVMD = nameAttribute != null && NumberParser.Contains(nameAttribute.Value, "vmd");
            if (!isVMD || versionAttribute == null)
            {
                continue;
            }

            var rawVersion = versionAttribute.Value;
            // A raw version such as 4-2-1 becomes 4.2.1 so System.Version can parse it; unparsable
            // values are logged and skipped.
            var fixedVersion = rawVersion.Replace("-", ".");
            if (!System.Version.TryParse(fixedVersion, out var version))
            {
                Logger.Warn($"Invalid Vido Motion Detection version format: {fixedVersion}");
                continue;
            }

            // Entries whose Status is absent, or anything other than Running or Idle, are ignored.
            var valid = statusAttribute != null && (statusAttribute.Value == "Running" || statusAttribute.Value == "Idle");
            if (valid)
            {
                versions.Add(version);
            }
        }

        // Max compares versions component by component, so 4.2.1 beats 3.9.9. Over an empty list
        // it returns null, which leads to ExternalMotionDetector.
        var newestVersion = versions.Max();
        if (newestVersion != null)
        {
            return (Axis_VideoMotionDetectionVersion)newestVersion.Major;
        }

        return Axis_VideoMotionDetectionVersion.ExternalMotionDetector;
    }

    private static Rect ConvertRelativeToAbsolute(double x1, double y1, double x2, double y2)
    {
        var p1 = new Point(x1, y1);
        var p2 = new Point(x2, y2);

        var c1 = ConvertPointRelativeToAbsolute(p1);
        var c2 = ConvertPointRelativeToAbsolute(p2);
        // Rect(Point, Point) spans both corners in any order, so the vertical flip below still
        // yields a non-negative height.
        var rect = new Rect(c1, c2);

        return rect;
    }

    // Convert point from percentage of width and height (in device system of coordinates) to normalized system 
    // of coordinates. Performs symmetry depending on the axe.
    // Point[0,0] on the device = Point[-1,1] on the UI.
    private static Point ConvertPointRelativeToAbsolute(Point point)
    {
        var xn = RangeMapper2.ToTarget(point.X, -1, 1, 0, 1);
        // Y passes its last two bounds as 1, 0 where x passes 0, 1, and this is what flips the
        // vertical axis.
        var yn = RangeMapper2.ToTarget(point.Y, -1, 1, 1, 0);
        var p = new Point(xn, yn);

        return p;
    }
}
