/*
 * Holds a trajectory as an ordered list of segments. It answers where the tracked object was at a
 * given time and on which plan, and builds a text description from every segment.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ClientLib {
internal class Trajectory
{
    private List<TrajectoryPart> segments;
    
    internal List<TrajectoryPart> Segments
    {
        get
        {
            if (segments == null)
            {
                segments = new List<TrajectoryPart>();
            }
            return segments;
        }
    }

    internal LinkedTrajectoryPart GetPointAt(DateTime time)
    {
        LinkedTrajectoryPart result = new LinkedTrajectoryPart();
        if (Segments.Count == 0)
        {
            return result;
        }
        // The first segment whose range contains the time wins, so list order settles overlaps and
        // shared boundaries.
        for (int count = Segments.Count, i = 0; i < count; i++)
        {
            if (Segments[i].ContainsTime(time))
            {
                result.PlanId = Segments[i].PlanId;
                result.Point = Segments[i].GetPointAt(time);
                return result;
            }
        }
        // When no segment matches, times before the first start clamp to that segment's start
        // point, and times after the last end clamp to its end point. A time in a gap between
        // segments, like an empty list, returns the default result.
        if (time < Segments[0].StartTime)
        {
            result.Point = Segments[0].StartPoint;
            result.PlanId = Segments[0].PlanId;
        }
        if (time > Segments[Segments.Count - 1].EndTime)
        {
            result.Point = Segments[Segments.Count - 1].EndPoint;
            result.PlanId = Segments[Segments.Count - 1].PlanId;
        }
        return result;
    }

    internal virtual string GetDescription()
    {
        string description = "Trajectory: ";
        if (Segments != null && Segments.Count > 0)
        {
            for (int count = Segments.Count, i = 0; i < count; i++)
            {
                description = description + Environment.NewLine + i + Environment.NewLine + Segments[i].Describe();
            }
        }
        return description;
    }
}
}
