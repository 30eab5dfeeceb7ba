/*
 * Carries a pair of in and out counts as an event, both fixed at construction as 64-bit values.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Tracking.Common.Events
{
	[GardalorSerializable]
	[Guid("EB4D4043-82B1-4A01-B89E-64CB030DE450")]
	[Serializable]
	[EventNotUseInScenarios]
	public class CountersUpdatedEvent : RawEvent
	{
		public long InCount { get; }
		public long OutCount { get; }

		public CountersUpdatedEvent(long inCount, long outCount)
		{
			InCount = inCount;
			OutCount = outCount;
		}
	}
}
