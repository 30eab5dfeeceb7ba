/*
 * Models a trajectory as an ordered list of parts and adds a camera segment that bends through a
 * middle point. CameraTrajectorySegment splits its span at MidTime into two sub-spans, and each
 * sub-span is passed to the ITimelineCalculator. MultiTrajectory.GetPointAt returns the first part
 * active at a time. Before the first part or after the last one it clamps to the nearest end
 * point.
 */
using System;
using System.Collections.Generic;
using System.Windows;

internal class CameraTrajectorySegment : TrajectoryPart
{
	protected Point midPoint;
	protected DateTime midTime;

	internal DateTime MidTime { get { return midTime; } set { midTime = value; } }
	internal Point MidPoint { get { return midPoint; } set { midPoint = value; } }

	/// <summary>
	/// Both ends are included, while IntercameraTrajectorySegment excludes its ends, so at a shared
	/// boundary time only the camera segment matches.
	/// </summary>
	internal override bool IsActiveAt(DateTime time)
	{
		return time >= StartTime && time <= EndTime;
	}

	internal override Point PositionAt(DateTime time)
	{
		Point pt;
		// Times up to and including MidTime use the first half; later times use the second half.
		if (time <= midTime)
			pt = InterpolatorValue.InterpolatePoint(StartPoint, MidPoint, StartTime, MidTime, time);
		else
			pt = InterpolatorValue.InterpolatePoint(MidPoint, EndPoint, MidTime, EndTime, time);
		return pt;
	}

	/// <summary>
	/// Only the interior points of each half are kept. With LinearPointInterpolator each half
	/// yields two end points and no interior, so the result is just MidPoint. With
	/// MidpointPointInterpolator the result is the middle of each half followed by MidPoint.
	/// </summary>
	internal override List<TimedPoint> GetWaypoints()
	{
		List<TimedPoint> panelPoints = new List<TimedPoint>();

		List<TimedPoint> startPoints = InterpolatorValue.GetTimedPoints(StartPoint, MidPoint, StartTime, MidTime);
		for (int i = 1; i < startPoints.Count - 1; i++)
		{
			panelPoints.Add(startPoints[i]);
		}
		List<TimedPoint> endPoints = InterpolatorValue.GetTimedPoints(MidPoint, EndPoint, MidTime, EndTime);
		for (int i = 1; i < endPoints.Count - 1; i++)
		{
			panelPoints.Add(endPoints[i]);
		}

		// MidPoint is appended last, after both halves, not between them.
		panelPoints.Add(new TimedPoint { Position = this.MidPoint, Time = this.MidTime });

		return panelPoints;
	}

	internal CameraTrajectorySegment(DateTime timeStart, DateTime timeEnd, DateTime timeMid,
		Point pointStart, Point pointEnd, Point pointMid, Guid planId, Guid cameraId, ITimelineCalculator calculator)
	{
		StartTimeValue = timeStart;
		EndTimeValue = timeEnd;
		midTime = timeMid;
		StartPointValue = pointStart;
		EndPointValue = pointEnd;
		midPoint = pointMid;
		PlanIdValue = planId;
		CameraIdValue = cameraId;
		InterpolatorValue = calculator;
	}

	protected override string GetTypeString()
	{
		return "Camera";
	}

	protected override string FormatTime()
	{
		return string.Format("{0:HH:mm:ss.fff}-{1:HH:mm:ss.fff}-{2:HH:mm:ss.fff}", StartTime, MidTime, EndTime);
	}

	protected override string FormatPoints()
	{
		return string.Format("({0:F1};{1:F1})-({2:F1};{3:F1})-({4:F1};{5:F1})",
			StartPoint.X, StartPoint.Y,
			MidPoint.X, MidPoint.Y,
			EndPoint.X, EndPoint.Y);
	}
}

internal class MultiTrajectory
{
	/// <summary>
	/// Created lazily by Segments, so Segments is never null.
	/// </summary>
	private List<TrajectoryPart> _trajectory;

	internal List<TrajectoryPart> Segments
	{
		get
		{
			if (_trajectory == null)
			{
				_trajectory = new List<TrajectoryPart>();
			}
			return _trajectory;
		}
	}

	internal PartAtTime GetPointAt(DateTime time)
	{
		PartAtTime res = new PartAtTime();
		// With no parts, a default PartAtTime is returned.
		if (Segments.Count == 0)
		{
			return res;
		}
		for (int i = 0, count = Segments.Count; i < count; i++)
		{
			if (Segments[i].IsActiveAt(time))
			{
				res.PlanId = Segments[i].PlanId;
				res.Position = Segments[i].PositionAt(time);
				return res;
			}
		}
		// Reached when no part is active. A time in a gap between parts, such as 25 with parts
		// covering 10–20 and 30–40, matches neither clamp and returns the default result.
		if (time < Segments[0].StartTime)
		{
			res.Position = Segments[0].StartPoint;
			res.PlanId = Segments[0].PlanId;
		}
		if (time > Segments[Segments.Count - 1].EndTime)
		{
			res.Position = Segments[Segments.Count - 1].EndPoint;
			res.PlanId = Segments[Segments.Count - 1].PlanId;
		}
		return res;
	}

	internal virtual string ToDebugString()
	{
		string info = "Trajectory: ";
		// The null check cannot fail because the Segments getter creates the list.
		if (Segments != null && Segments.Count > 0)
		{
			for (int i = 0, count = Segments.Count; i < count; i++)
			{
				info = info + Environment.NewLine + i + Environment.NewLine + Segments[i].Describe();
			}
		}
		return info;
	}
}
