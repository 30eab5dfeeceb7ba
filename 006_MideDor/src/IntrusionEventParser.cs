/*
 * Builds area-monitoring events from alert-stream XML. The text is deserialized into
 * EventNotificationAlert, and the first detection region's coordinate list is converted to points
 * in the 0–1 range. The eventType string then picks which event class wraps those points. A
 * message without a region list, or with an unrecognized eventType, yields false and a null event.
 */
using Basic;
using Basic.Device.Analysts.AreaMonitoring;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

internal static class IntrusionEventParser
{
	/// <summary>
	/// Returns true only for fielddetection, regionEntrance or regionExiting with a region present.
	/// XML and number-format errors are not caught and reach the caller.
	/// </summary>
	public static bool TryParseIntrusionEvent(string b, out CameraBuiltInIntrusionDetectionEvent c)
	{
		c = null;

		EventNotificationAlert e = Deserialize(b);
		List<RegionPoint> f = e.DetectionRegionList?.DetectionRegionEntry?.RegionCoordinatesList?.RegionCoordinates;
		if (f == null)
		{
			return false;
		}

		List<PointF> m = ToPoints(f);
		string p = e.EventType;
		// At most one of these comparisons can match. Entrance and exiting events are returned
		// through the intrusion event type they derive from.
		if (p == "fielddetection")
		{
			c = new CameraBuiltInIntrusionDetectionEvent(m);
		}

		if (p == "regionEntrance")
		{
			c = new CameraBuiltInAreaEntranceEvent(m);
		}

		if (p == "regionExiting")
		{
			c = new CameraBuiltInAreaExitingEvent(m);
		}

		return c != null;
	}

	private static EventNotificationAlert Deserialize(string b)
	{
		// Uses the same ampersand blanking and reader setup as EventNotificationParser.Parse, so
		// both parsers accept the same input.
		string c = b.Replace('&', ' ');

		using (StringReader e = new StringReader(c))
		{
			using (XmlTextReader f = new XmlTextReader(e))
			{
				f.Namespaces = false;
				f.XmlResolver = null;
				f.DtdProcessing = DtdProcessing.Ignore;
				XmlSerializer m = new XmlSerializer(typeof(EventNotificationAlert));
				return (EventNotificationAlert)m.Deserialize(f);
			}
		}
	}

	private static List<PointF> ToPoints(IEnumerable<RegionPoint> b)
	{
		List<PointF> c = new List<PointF>();
		foreach (RegionPoint f in b)
		{
			string m = f.PositionX;
			float p = ToRelativeCoordinate(m);
			string s = f.PositionY;
			float t = ToRelativeCoordinate(s);
			PointF x = new PointF(p, t);
			c.Add(x);
		}

		return c;
	}

	private static float ToRelativeCoordinate(string b)
	{
		// int.Parse throws on empty or fractional text. The device value is then scaled from the
		// 0–1000 range to 0–1.
		int c = int.Parse(b);
		float f = (float)CoordinateMath.MapRange(c, 0, 1000, 0, 1);
		return f;
	}
}
