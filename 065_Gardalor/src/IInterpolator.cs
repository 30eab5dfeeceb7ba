using System;
using System.Collections.Generic;
using System.Windows;

/// <summary>
/// How a tracked object moves between two points of a plan: its position at a moment between the two times, and
/// the points (with their times) its path on the plan is drawn through, the ends included.
/// </summary>
public interface IInterpolator
{
    Point Interpolate(Point from, Point to, DateTime fromTime, DateTime toTime, DateTime time);

    List<PointTime> GetPathPoints(Point from, Point to, DateTime fromTime, DateTime toTime);
}
