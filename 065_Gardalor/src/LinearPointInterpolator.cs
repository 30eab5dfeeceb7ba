/*
 * Supplies the straight-line interpolator for trajectory segments. Positions come from linear
 * interpolation, and the path is just its two endpoints.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ClientLib;

internal class LinearPointInterpolator: IInterpolator
{
    public Point Interpolate(
        Point from, Point to, DateTime fromTime, DateTime toTime, DateTime time)
    {
        return TrajectoryMath.InterpolateLinear(from, to, fromTime, toTime, time);
    }

    public List<PointTime> GetPathPoints(Point from, Point to, DateTime fromTime, DateTime toTime)
    {
        // With no inner points, segments that strip both ends get no samples from this
        // interpolator.
        return new List<PointTime>
        {
            new PointTime
            {
                Point = from,
                Time = fromTime
            },
            new PointTime
            {
                Point = to,
                Time = toTime
            }
        };
    }
}
