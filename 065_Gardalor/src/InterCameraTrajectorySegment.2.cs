/*
 * Describes the gap in a trajectory between two camera segments as a single interpolated run from
 * start point to end point. Positions and samples both come from the injected interpolator, and no
 * camera is attached.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ClientLib;

internal class InterCameraTrajectorySegment: TrajectoryPart
{
    internal override bool ContainsTime(DateTime time)
    {
        // The bounds are exclusive, so an instant equal to a boundary falls to the neighbouring
        // camera segment, whose bounds are inclusive.
        return time > StartTime && time < EndTime;
    }
    internal override Point GetPointAt(DateTime time)
    {
        return interpolator.Interpolate(StartPoint, EndPoint, StartTime, EndTime, time);
    }
    internal override List<PointTime> GetSamples()
    {
        List<PointTime> path = interpolator.GetPathPoints(StartPoint, EndPoint, StartTime, EndTime);
        List<PointTime> samples = new List<PointTime>();
        for (int i = 1; i < path.Count - 1; i++)
        {
            samples.Add(path[i]);
        }
        return samples;
    }

    internal InterCameraTrajectorySegment(DateTime startTime, DateTime endTime, Point startPoint, Point endPoint, Guid planId, IInterpolator interpolator)
    {
        this.startTime = startTime;
        this.endTime = endTime;
        this.startPoint = startPoint;
        this.endPoint = endPoint;
        this.planId = planId;
        // The empty id marks that no camera covers this stretch.
        cameraId = Guid.Empty;
        this.interpolator = interpolator;
    }

    protected override string GetPartName()
    {
        return "Intercamera";
    }
}
