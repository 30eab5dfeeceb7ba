/*
 * Describes the part of a trajectory seen by one camera, running from the start point through an
 * intermediate point at the middle time to the end point. Each half is passed to the injected
 * interpolator, which gives both positions and the path points used as samples. The formatting
 * overrides supply the name, three times and three points for the base description.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ClientLib;

internal class CameraTrajectorySegment: TrajectoryPart
{
    protected Point point;

    protected DateTime middleTime;

    internal DateTime MiddleTime
    {
        get
        {
            return middleTime;
        }
        set
        {
            middleTime = value;
        }
    }

    internal Point Point
    {
        get
        {
            return point;
        }
        set
        {
            point = value;
        }
    }

    internal override bool ContainsTime(DateTime time)
    {
        return time >= StartTime && time <= EndTime;
    }
    internal override Point GetPointAt(DateTime time)
    {
        Point result;
        // Times up to and including the middle time use the first half. For example, with start
        // 10:00:00, middle 10:00:02 and end 10:00:04, the time 10:00:02 uses StartPoint to Point
        // and 10:00:03 uses Point to EndPoint.
        if (time <= middleTime)
        {
            result = interpolator.Interpolate(StartPoint, Point, StartTime, MiddleTime, time);
        }
        else
        {
            result = interpolator.Interpolate(Point, EndPoint, MiddleTime, EndTime, time);
        }
        return result;
    }

    internal override List<PointTime> GetSamples()
    {
        List<PointTime> samples = new List<PointTime>();
        List<PointTime> firstPath = interpolator.GetPathPoints(StartPoint, Point, StartTime, MiddleTime);
        List<PointTime> secondPath;
        // Index 0 and the last index are each half's own endpoints, so only inner points are kept.
        // The linear interpolator's two-point list adds nothing here, and the curved one adds only
        // its elbow.
        for (int i = 1; i < firstPath.Count - 1; i++)
        {
            samples.Add(firstPath[i]);
        }
        secondPath = interpolator.GetPathPoints(Point, EndPoint, MiddleTime, EndTime);
        for (int j = 1; j < secondPath.Count - 1; j++)
        {
            samples.Add(secondPath[j]);
        }
        // The middle point is appended after both halves, so the list is not in time order.
        samples.Add(new PointTime
        {
            Point = Point,
            Time = MiddleTime
        });
        return samples;
    }

    internal CameraTrajectorySegment(DateTime startTime, DateTime endTime, DateTime middleTime, Point startPoint, Point endPoint, Point point, Guid planId, Guid cameraId, IInterpolator interpolator)
    {
        this.startTime = startTime;
        this.endTime = endTime;
        this.middleTime = middleTime;
        this.startPoint = startPoint;
        this.endPoint = endPoint;
        this.point = point;
        this.planId = planId;
        this.cameraId = cameraId;
        this.interpolator = interpolator;
    }

    protected override string GetPartName()
    {
        return "Camera";
    }

    protected override string FormatTimes()
    {
        return string.Format("{0:HH:mm:ss.fff}-{1:HH:mm:ss.fff}-{2:HH:mm:ss.fff}", StartTime, MiddleTime, EndTime);
    }
    protected override string FormatPoints()
    {
        return string.Format("({0:F1};{1:F1})-({2:F1};{3:F1})-({4:F1};{5:F1})", new object[]
        {
            StartPoint.X,
            StartPoint.Y,
            Point.X,
            Point.Y,
            EndPoint.X,
            EndPoint.Y
        });
    }
}
