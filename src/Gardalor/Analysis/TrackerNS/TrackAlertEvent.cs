using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Analysis.TrackerNS
{
	/// <summary>
	/// An alert of the tracker: a tracked object met one of the channel's alert zones or lines (AlertProcessorBase
	/// raises it with the object's box at that time: whole units of the frame's 0..65000 scale, as TrackElementEvent).
	/// The alert's settings and type (AlertSettings, AlertType) are the tracker's settings' types, not written here.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	[Guid("5B0E3C1A-8D4F-4C62-9E1B-2F7A6C3D9E10")]
	[EventSource("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
	[DistributeEventOnArchiveServer(true, false)]
	public class TrackAlertEvent : RawEvent
	{
		[EventFieldSaveableOrScenariesUsable(0)]
		public Guid AlertID;

		[EventFieldSaveableOrScenariesUsable(1)]
		public Guid AlertZoneID;

		/// <summary>The track (trajectory) that raised the alert.</summary>
		[EventFieldSaveableOrScenariesUsable(2)]
		public Guid TrajectoryId;

		/// <summary>The alert's name as its settings give it.</summary>
		[EventFieldSaveableOrScenariesUsable(3)]
		public string Comment;

		/// <summary>The object's time as the tracker gives it (FILETIME, UTC).</summary>
		[EventFieldSaveableOrScenariesUsable(4)]
		public long AlertTime;

		[EventFieldSaveableOrScenariesUsable(5)]
		public int X;

		[EventFieldSaveableOrScenariesUsable(6)]
		public int Y;

		[EventFieldSaveableOrScenariesUsable(7)]
		public int W;

		[EventFieldSaveableOrScenariesUsable(8)]
		public int H;

		/// <summary>The alert that was raised (its settings) and its kind.</summary>
		public AlertSettings AlertSettings;

		public AlertType AlertType;

		/// <summary>The box in fractions of the picture (the library's 65000ths, CoordinateConverter).</summary>
		public double XIface { get { return CoordinateConverter.NativeToFloat(X); } }
		public double YIface { get { return CoordinateConverter.NativeToFloat(Y); } }
		public double WIface { get { return CoordinateConverter.NativeToFloat(W); } }
		public double HIface { get { return CoordinateConverter.NativeToFloat(H); } }

		public ushort XLib { get { return (ushort)X; } set { X = value; } }
		public ushort YLib { get { return (ushort)Y; } set { Y = value; } }
		public ushort WLib { get { return (ushort)W; } set { W = value; } }
		public ushort HLib { get { return (ushort)H; } set { H = value; } }
	}

	/// <summary>The tracker's alert whose settings ask for it to be kept in the events database.</summary>
	[Serializable]
	[GardalorSerializable]
	[Guid("A6C2D4E8-3B71-4F95-8C0D-1E9F7B5A2C64")]
	[EventSource("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
	[EventSaveable(EventSaveMode.Inherited, "TrackingAlert", EventGenerationFrequency.LowFrequency)]
	[DistributeEventOnArchiveServer(true, false)]
	public class TrackAlertSaveableEvent : TrackAlertEvent
	{
	}
}
