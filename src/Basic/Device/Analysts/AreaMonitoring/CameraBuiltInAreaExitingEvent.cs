/*
 * Event for an exit from a monitored area, raised by a camera's built-in analyst. It keeps the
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
	[EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraAreaExitingEvent")]
	[Guid("A13BF94A-5519-4D29-AE17-27454272373D")]
	[GardalorSerializable]
	[EventSaveable(EventSaveMode.DataStorage | EventSaveMode.ScenariesEnable, "CameraAreaExiting", EventGenerationFrequency.NotPeriodically)]
	[EventTreePath("EventTree.Device", "EventTree.Signals")]
	[EventIsUsedInHttpApi]
	public class CameraBuiltInAreaExitingEvent : CameraBuiltInIntrusionDetectionEvent
	{
		/// <summary>
		/// The points are passed to the base constructor, which splits them into X and Y byte
		/// arrays.
		/// </summary>
		public CameraBuiltInAreaExitingEvent(List<PointF> areaNormalizedCoordinates) : base(areaNormalizedCoordinates) {}

		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
			// This replaces the intrusion text with the area-exiting key. The result reads
			// "<analyst text>. <event text>" and does not include the area's coordinates.
			string analystText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
			string eventText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.AreaExitingDetected");

			return new EventTextDescription(
				analystText + ". " + eventText);
		}
	}
}
