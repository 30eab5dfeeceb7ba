/*
 * Wraps a single Trajectory, which is passed to the constructor and exposed afterwards through a
 * get-only property.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Algorithms.Tracking;

namespace Tracking.Common.Events
{
	[GardalorSerializable]
	[Guid("6A19F768-0E97-4A84-B476-CAFBD1DBFC65")]
	[Serializable]
	[EventSource("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
	[DistributeEventOnArchiveServer(true, false)]
	public class TrackResolveEvent : RawEvent
	{
		public TrackResolveEvent(Trajectory trajectory)
		{
			Trajectory = trajectory;
		}

		public Trajectory Trajectory { get; }
	}
}
