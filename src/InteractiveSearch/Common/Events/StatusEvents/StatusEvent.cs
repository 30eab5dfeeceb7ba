/*
 * Abstract serializable base for the status events shown, adding nothing to RawEvent beyond a
 * protected constructor.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;


namespace InteractiveSearch.Common.Events.StatusEvents
{
	[Guid("8A903320-8528-438B-A2F7-6A29DD36065E")]
	[Serializable]
	[GardalorSerializable]
	public abstract class StatusEvent : RawEvent
	{
		protected StatusEvent()
		{
		}
	}
}
