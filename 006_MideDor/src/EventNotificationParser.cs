/*
 * Turns a raw alert-stream message into an EventNotificationAlert object, using XmlSerializer over
 * a reader set up for lenient parsing.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Basic;

internal static class EventNotificationParser
{
	public static EventNotificationAlert Parse(string b)
	{
		// Every ampersand becomes a space, so a bare '&' in device text cannot stop parsing as a
		// broken entity reference. Escaped entities such as &amp; are blanked too.
		string c = b.Replace('&', ' ');

		using (StringReader e = new StringReader(c))
		{
			using (XmlTextReader f = new XmlTextReader(e))
			{
				// With namespaces off, an xmlns attribute on the root does not place the elements
				// in a namespace, so the unqualified names in the mapping still match.
				f.Namespaces = false;
				// No external resources are resolved and any DTD is skipped; errors from
				// Deserialize reach the caller.
				f.XmlResolver = null;
				f.DtdProcessing = DtdProcessing.Ignore;
				XmlSerializer m = new XmlSerializer(typeof(EventNotificationAlert));
				return (EventNotificationAlert)m.Deserialize(f);
			}
		}
	}
}
