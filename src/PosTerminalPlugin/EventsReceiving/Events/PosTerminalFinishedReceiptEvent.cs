/*
 * Event for one completed receipt: ReceiptMonitor passes the UTC time its first row arrived and
 * all of its rows joined by '\n'.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;


namespace PosTerminalPlugin.EventsReceiving.Events
{
	[Serializable]
	[GardalorSerializable]
	[Guid(Id)]
	[EventSaveable(EventSaveMode.Save, "posterminalfinishedevents", EventGenerationFrequency.OncePerFrame)]
	class PosTerminalFinishedReceiptEvent : RawEvent
	{
		public const string Id = "0A91386D-FB63-4574-BDE5-4F5030F63A8C";

		/// <summary>
		/// The indexes 0 and 1 set the order of the two fields.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(0)]
		public readonly DateTime ReceiptStartTime;

		[EventFieldSaveableOrScenariesUsable(1)]
		public readonly string ReceiptText;

		public PosTerminalFinishedReceiptEvent(DateTime startTime, string receiptText)
		{
			ReceiptStartTime = startTime;
			ReceiptText = receiptText;
		}
	}
}
