/*
 * Event for something appearing in a monitored area, raised by a camera's built-in analyst. It
 * keeps the intrusion event's storage of area coordinates and has its own event attributes and
 * description text.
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
	[EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraAreaAppearingEvent")]
    [EventTreePath("EventTree.Device", "EventTree.Signals")]
	[EventSaveable(EventSaveMode.ScenariesEnable | EventSaveMode.DataStorage, "CameraAreaAppearing", EventGenerationFrequency.NotPeriodically)]
	[Guid("EC334A7D-3642-49C9-90A9-1EAC9C27073F")]
	[EventIsUsedInHttpApi]
	[GardalorSerializable]
	public class CameraBuiltInAreaAppearingEvent : CameraBuiltInIntrusionDetectionEvent
	{
		/// <summary>
		/// The points are passed to the base constructor, which splits them into X and Y byte
		/// arrays.
		/// </summary>
		public CameraBuiltInAreaAppearingEvent(List<PointF> areaNormalizedCoordinates) : base(areaNormalizedCoordinates) {}

		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
            // This replaces the intrusion text with the area-appearing key. The result reads
            // "<analyst text>. <event text>" and does not include the area's coordinates.
            string analystText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
            string eventText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.AreaAppearingDetected");

            return new EventTextDescription(
                analystText + ". " + eventText);
		}
	}
}
