using System;
using System.Collections.Generic;
using System.Windows;

// The plan timeline's parts, as their callers use them (065's PlanTrajectoryService, Trajectory, AnalysisServiceFactory).

/// <summary>
/// A client's service made for one tracking (AnalysisServiceFactory.CreateServiceContext): the plan timeline.
/// </summary>
public interface IServiceContext
{
}

namespace ClientLib
{
    /// <summary>
    /// Where the tracked object is at a moment: the plan and the point on it (Trajectory.GetPointAt), with the
    /// interval of that plan the writer keeps for the moment (PlanInfo; null when none holds it).
    /// </summary>
    public class LinkedTrajectoryPart
    {
        public Guid PlanId { get; set; }

        public Point Point { get; set; }

        public PlanTrackInterval PlanInfo { get; set; }
    }

    /// <summary>
    /// A time the object was on one plan and the path it took there (the points, in order).
    /// </summary>
    public class PlanTrackInterval
    {
        public PlanTrackInterval(Guid planId, List<Point> points, DateTime startTime, DateTime endTime)
        {
            PlanId = planId;
            Points = points;
            StartTime = startTime;
            EndTime = endTime;
        }

        public Guid PlanId { get; private set; }

        public List<Point> Points { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }
    }

    /// <summary>
    /// The intervals when the object was on each plan, in time order (PlanTrajectoryService.BuildWriter).
    /// </summary>
    public class PlanTrackWriter
    {
        private readonly List<PlanTrackInterval> intervals = new List<PlanTrackInterval>();

        public List<PlanTrackInterval> Intervals
        {
            get { return intervals; }
        }

        /// <summary>
        /// The points are copied: the caller clears and reuses its list for the next plan.
        /// </summary>
        public void AddInterval(Guid planId, List<Point> points, DateTime startTime, DateTime endTime)
        {
            intervals.Add(new PlanTrackInterval(planId, new List<Point>(points), startTime, endTime));
        }

        /// <summary>
        /// The first interval that holds the time (its ends included), else null.
        /// </summary>
        public PlanTrackInterval GetPlanInfoAt(DateTime time)
        {
            return intervals.Find(x => x.StartTime <= time && time <= x.EndTime);
        }
    }

    /// <summary>
    /// A position asked for before the timeline has been given the found parts (PlanTrajectoryService.CreatePartAt).
    /// </summary>
    public class MissingConfigException : Exception
    {
    }
}
