/*
 * Holds the points seen for one object on one channel. First, last and middle times are taken from
 * list order, so the points must be kept in chronological order.
 */
using System;
using System.Collections.Generic;

internal class ObjectTrack
{
	private Guid _channelId;

	private List<TrackPoint> _points;

	internal ObjectTrack(Guid channelId)
	{
		_channelId = channelId;
	}

	internal Guid ChannelId => _channelId;

	internal List<TrackPoint> Points => _points ?? (_points = new List<TrackPoint>());

	/// <summary>
	/// An empty track gives MaxValue here and MinValue for LastTime, so Duration comes out
	/// negative.
	/// </summary>
	internal DateTime FirstTime => Points.Count > 0 ? Points[0].GetTime() : DateTime.MaxValue;

	internal DateTime LastTime => Points.Count > 0 ? Points[Points.Count - 1].GetTime() : DateTime.MinValue;

	internal TimeSpan Duration => LastTime - FirstTime;

	/// <summary>
	/// For points at 10:00:00 and 10:00:04, Duration is 4 s and MiddleTime is 10:00:02.
	/// </summary>
	internal DateTime MiddleTime => FirstTime + TimeSpan.FromMilliseconds(Duration.TotalMilliseconds / 2d);
}
