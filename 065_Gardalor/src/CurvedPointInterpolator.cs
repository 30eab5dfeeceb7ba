/*
 * Supplies the curved interpolator for trajectory segments. Positions come from orthogonal
 * interpolation, and the drawn path bends once at an elbow point.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ClientLib;

public class CurvedPointInterpolator: IInterpolator
{
    public Point Interpolate(Point from, Point to, DateTime fromTime, DateTime toTime, DateTime time)
    {
        return TrajectoryMath.InterpolateOrthogonal(from, to, fromTime, toTime, time);
    }
    public List<PointTime> GetPathPoints(Point from, Point to, DateTime fromTime, DateTime toTime)
    {
        // The elbow is placed between the two endpoints in the list, so callers that strip the
        // first and last entries keep only the elbow as a sample.
        TimedPoint elbowPoint = TrajectoryMath.GetElbowPoint(from, to, fromTime, toTime);
        PointTime elbow = new PointTime { Point = elbowPoint.Position, Time = elbowPoint.Time };
        return new List<PointTime>
        {
            new PointTime
            {
                Point = from,
                Time = fromTime
            },
            elbow,
            new PointTime
            {
                Point = to,
                Time = toTime
            }
        };
    }
}
