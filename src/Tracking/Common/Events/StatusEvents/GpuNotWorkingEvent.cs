/*
 * Declares a StatusEvent subtype with no fields, so the event type itself is the only information
 * it conveys.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Tracking.Common.Events.StatusEvents
{
	[GardalorSerializable]
	[Guid("4CB85395-DEC4-42C5-B563-D7F6958CF46A")]
	[Serializable]
	[DistributeEventOnArchiveServer(true, false)]
	public class GpuNotWorkingEvent : StatusEvent
	{
	}
}
