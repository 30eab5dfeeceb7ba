using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Analysis.TrackerNS
{
	/// <summary>
	/// The event of one tracked object's element (its box now and next) that the archive stores in the TRACKELEMENT
	/// table; the track search maps rows back to this event type by its GUID. The columns are the ones the track
	/// search procedures (FindTracksQuery) read, in their order: ID, FIRSTTIME, X, Y, W, H, XNEXT, YNEXT, WNEXT, HNEXT.
	/// Boxes are held as the tracker gives them (TrackProcessor sets them from its blobs): centre and size in whole
	/// units of the frame's 0..65000 scale (DetectionRequest.ScaleUnits); the Iface values are the same in parts of
	/// the frame (0..1).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	[EventSaveable(EventSaveMode.EventLogOnly, "trackelement", EventGenerationFrequency.High)]
	[Guid("446B6AF0-D431-4A88-A259-E81A74EBE914")]
	public class TrackElementEvent : RawEvent
	{
		/// <summary>DetectionRequest.ScaleUnitsDouble: the frame's width and height in the tracker's units.</summary>
		private const double ScaleUnits = 65000d;

		/// <summary>The track the element belongs to.</summary>
		[EventFieldSaveableOrScenariesUsable(0)]
		public Guid ID;

		/// <summary>The element's time as the tracker gives it (FILETIME, UTC).</summary>
		[EventFieldSaveableOrScenariesUsable(1)]
		public long FirstTime;

		[EventFieldSaveableOrScenariesUsable(2)]
		public int X;

		[EventFieldSaveableOrScenariesUsable(3)]
		public int Y;

		[EventFieldSaveableOrScenariesUsable(4)]
		public int W;

		[EventFieldSaveableOrScenariesUsable(5)]
		public int H;

		[EventFieldSaveableOrScenariesUsable(6)]
		public int XNext;

		[EventFieldSaveableOrScenariesUsable(7)]
		public int YNext;

		[EventFieldSaveableOrScenariesUsable(8)]
		public int WNext;

		[EventFieldSaveableOrScenariesUsable(9)]
		public int HNext;

		public ushort XLib { get { return (ushort)X; } set { X = value; } }
		public ushort YLib { get { return (ushort)Y; } set { Y = value; } }
		public ushort WLib { get { return (ushort)W; } set { W = value; } }
		public ushort HLib { get { return (ushort)H; } set { H = value; } }
		public ushort XNextLib { get { return (ushort)XNext; } set { XNext = value; } }
		public ushort YNextLib { get { return (ushort)YNext; } set { YNext = value; } }
		public ushort WNextLib { get { return (ushort)WNext; } set { WNext = value; } }
		public ushort HNextLib { get { return (ushort)HNext; } set { HNext = value; } }

		public double XIface { get { return X / ScaleUnits; } }
		public double YIface { get { return Y / ScaleUnits; } }
		public double WIface { get { return W / ScaleUnits; } }
		public double HIface { get { return H / ScaleUnits; } }
	}

	/// <summary>
	/// A track element event that also carries the element's index data, stored with it for the indexed track search.
	/// </summary>
	[Guid("4EFEE336-D5B1-4D9C-B4C5-1F78F6E0EAAC")]
	public class TrackElementExEvent : TrackElementEvent
	{
		public byte[] IndexData;
	}
}
