/*
 * A straight part of a trajectory between two cameras, with an empty camera id. The whole span is
 * passed to the ITimelineCalculator. Only end-excluding activity and interior waypoints are used,
 * so it yields to adjacent camera segments at shared boundaries.
 */
using System;
using System.Collections.Generic;
using System.Windows;

internal class IntercameraTrajectorySegment : TrajectoryPart
{
	internal override bool IsActiveAt(DateTime time)
	{
		// Strict bounds: at exactly StartTime or EndTime the neighbouring camera segment, which
		// includes its ends, is matched instead.
		return time > StartTime && time < EndTime;
	}

	internal override Point PositionAt(DateTime time)
	{
		return InterpolatorValue.InterpolatePoint(StartPoint, EndPoint, StartTime, EndTime, time);
	}

	internal override List<TimedPoint> GetWaypoints()
	{
		List<TimedPoint> points = InterpolatorValue.GetTimedPoints(StartPoint, EndPoint, StartTime, EndTime);
		List<TimedPoint> panelPoints = new List<TimedPoint>();
		// The first and last points are skipped because they coincide with the ends of the
		// adjoining segments.
		for (int i = 1; i < points.Count - 1; i++)
		{
			panelPoints.Add(points[i]);
		}
		return panelPoints;
	}

	internal IntercameraTrajectorySegment(DateTime timeStart, DateTime timeEnd, Point pointStart, Point pointEnd, Guid planId, ITimelineCalculator calculator)
	{
		StartTimeValue = timeStart;
		EndTimeValue = timeEnd;
		StartPointValue = pointStart;
		EndPointValue = pointEnd;
		PlanIdValue = planId;
		CameraIdValue = Guid.Empty;
		InterpolatorValue = calculator;
	}

	protected override string GetTypeString()
	{
		return "Intercamera";
	}
}
