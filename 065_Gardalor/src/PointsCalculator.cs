/*
 * Provides two ITimelineCalculator strategies for drawing a path between two timed points. Callers
 * keep only the interior points of GetTimedPoints. The linear one therefore adds no waypoints, and
 * the midpoint one adds exactly the single middle point from TrajectoryGeometry.
 */
using System;
using System.Collections.Generic;
using System.Windows;

internal class LinearPointInterpolator : ITimelineCalculator
{
	public Point InterpolatePoint(Point beginPt, Point endPt, DateTime beginTime, DateTime endTime, DateTime time)
	{
		return TrajectoryGeometry.InterpolateByTime(beginPt, endPt, beginTime, endTime, time);
	}

	public List<TimedPoint> GetTimedPoints(Point startPoint, Point endPoint, DateTime startTime, DateTime endTime)
	{
		// Only the two end points are returned, so callers that drop the ends get no waypoints.
		List<TimedPoint> panelPoints = new List<TimedPoint>()
		{
			new TimedPoint { Position = startPoint, Time = startTime },
			new TimedPoint { Position = endPoint, Time = endTime }
		};

		return panelPoints;
	}
}

public class MidpointPointInterpolator : ITimelineCalculator
{
	public Point InterpolatePoint(Point beginPt, Point endPt, DateTime beginTime, DateTime endTime, DateTime time)
	{
		return TrajectoryGeometry.InterpolateViaCorner(beginPt, endPt, beginTime, endTime, time);
	}

	public List<TimedPoint> GetTimedPoints(Point startPoint, Point endPoint, DateTime startTime, DateTime endTime)
	{
		// This middle point is the only one that survives when callers strip the first and last
		// entries.
		TimedPoint midPt = TrajectoryGeometry.GetMidPoint(startPoint, endPoint, startTime, endTime);

		List<TimedPoint> panelPoints = new List<TimedPoint>()
		{
			new TimedPoint { Position = startPoint, Time = startTime },
			midPt,
			new TimedPoint { Position = endPoint, Time = endTime }
		};

		return panelPoints;
	}
}
