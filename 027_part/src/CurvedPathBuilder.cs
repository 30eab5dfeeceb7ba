/*
 * Builds a three-point timed path for a curve, namely the start at dt1, a middle point from
 * GeometryHelper.CalculateDot, and the stop at dt2. Positions at a given time are taken from
 * GeometryHelper.SamplePoint.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public class CurvedPathBuilder : BaseShapeDrawer
{
    public Point InterpolatePoint(Point startPoint, Point stopPoint, DateTime dt1, DateTime dt2, DateTime dt3)
    {
        return GeometryHelper.SamplePoint(startPoint, stopPoint, dt1, dt2, dt3);
    }

    public List<TimedPoint> BuildSegments(Point startPoint, Point stopPoint, DateTime dt1, DateTime dt2)
    {
        var middlePoint = GeometryHelper.CalculateDot(startPoint, stopPoint, dt1, dt2);


        var points = new List<TimedPoint> { new TimedPoint() { Position = startPoint, Time = dt1 }, middlePoint, new TimedPoint() { Position = stopPoint, Time = dt2 } };
        return points;
    }
}
