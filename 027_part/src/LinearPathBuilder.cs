/*
 * Linear counterpart to CurvedPathBuilder: a path is just the two timed endpoints, start at dt1
 * and stop at dt2. Positions at a given time come from GeometryHelper.InterpolatePoint.
 */
using System;
using System.Collections.Generic;
using System.Windows;

class LinearPathBuilder : BaseShapeDrawer
{
    public Point InterpolatePoint(Point startPoint, Point stopPoint, DateTime dt1, DateTime dt2, DateTime dt3)
    {
        return GeometryHelper.InterpolatePoint(startPoint, stopPoint, dt1, dt2, dt3);
    }

    public List<TimedPoint> BuildSegments(Point startPoint, Point stopPoint, DateTime dt1, DateTime dt2)
    {
        return new List<TimedPoint> { new TimedPoint() { Position = startPoint, Time = dt1 }, new TimedPoint() { Position = stopPoint, Time = dt2 } };
    }
}
