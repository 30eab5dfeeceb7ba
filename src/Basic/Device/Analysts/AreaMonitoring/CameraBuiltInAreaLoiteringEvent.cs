/*
 * Event for loitering in a monitored area, raised by a camera's built-in analyst. It keeps the
 * intrusion event's storage of area coordinates and has its own event attributes and description
 * text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Basic.Device.Analysts.AreaMonitoring
{
    [Serializable]
	[EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraAreaLoiteringEvent")]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
	[EventSaveable(EventSaveMode.DataStorage | EventSaveMode.ScenariesEnable, "CameraAreaLoitering", EventGenerationFrequency.NotPeriodically)]
	[Guid("CC1446C0-088F-49AD-9897-DC0F6AA317E2")]
	[EventIsUsedInHttpApi]
	[GardalorSerializable]
	public class CameraBuiltInAreaLoiteringEvent : CameraBuiltInIntrusionDetectionEvent
	{
		/// <summary>
		/// The points are passed to the base constructor, which splits them into X and Y byte
		/// arrays.
		/// </summary>
		public CameraBuiltInAreaLoiteringEvent(List<PointF> areaNormalizedCoordinates) : base(areaNormalizedCoordinates) {}

		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
			// This replaces the intrusion text with the area-loitering key. The result reads
			// "<analyst text>. <event text>" and does not include the area's coordinates.
			string analystText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
			string eventText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.AreaLoiteringDetected");

			return new EventTextDescription(
				analystText + ". " + eventText);
		}
	}
}
