/*
 * Event for an entrance into a monitored area, raised by a camera's built-in analyst. It keeps the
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
	[EventLocalizedName("Plugins.Cameras.Analysts.Events.CameraAreaEntranceEvent")]
	[Guid("CDDF2325-6964-42AC-8E99-78C43E040158")]
	[GardalorSerializable]
	[EventTreePath("EventTree.Device", "EventTree.Signals")]
	[EventSaveable(EventSaveMode.ScenariesEnable | EventSaveMode.DataStorage, "CameraAreaEntrance", EventGenerationFrequency.NotPeriodically)]
	[EventIsUsedInHttpApi]
	public class CameraBuiltInAreaEntranceEvent : CameraBuiltInIntrusionDetectionEvent
	{
		/// <summary>
		/// The points are passed to the base constructor, which splits them into X and Y byte
		/// arrays.
		/// </summary>
		public CameraBuiltInAreaEntranceEvent(List<PointF> areaNormalizedCoordinates) : base(areaNormalizedCoordinates) {}

		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
			// This replaces the intrusion text with the area-entrance key. The result reads
			// "<analyst text>. <event text>" and does not include the area's coordinates.
			string analystText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.CameraBuiltInAnalyst");
			string eventText = LocalizationProvider.LocalizeString("Plugins.Cameras.Analysts.Events.AreaEntranceDetected");

			return new EventTextDescription(
				analystText + ". " + eventText);
		}
	}
}
