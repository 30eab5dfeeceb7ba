/*
 * Event raised for each non-empty receipt row as it arrives, before the whole receipt is finished;
 * its one field is that row's text.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace PosTerminalPlugin.EventsReceiving.Events
{
	[Serializable]
	[GardalorSerializable]
	[Guid(Id)]
	[EventLocalizedName("Plugins.Integration.PosTerminal.PosTerminalReceiptRowEventName")]
	class PosTerminalReceiptRowEvent : RawEvent
	{
		/// <summary>
		/// The Guid attribute takes this constant, so changing it changes the type's GUID.
		/// </summary>
		public const string Id = "B6668939-1611-48F9-98F1-DC5F51E03E7F";

		[EventFieldLocalizedName("Plugins.Integration.PosTerminal.EventInfo")]
		[EventFieldSaveableOrScenariesUsable(0)]
		public readonly string ReceiptRow;

		public PosTerminalReceiptRowEvent(string receiptRow)
		{
			ReceiptRow = receiptRow;
		}
	}
}
