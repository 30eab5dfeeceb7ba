/*
 * Contract for a segment between two timed points: interpolate the point at a given time, or list
 * timed points along it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public interface ITimelineCalculator
{
    Point InterpolatePoint(Point startPoint, Point endPoint, DateTime startTime, DateTime endTime, DateTime time);
    List<TimedPoint> GetTimedPoints(Point startPoint, Point endPoint, DateTime startTime, DateTime endTime);
}
