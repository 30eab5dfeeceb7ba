/*
 * Reports one event for the last node of a trajectory whenever that node passes the zone polygon
 * test, or none otherwise. Process runs a precheck, tests the last node with IsInsideZone, then
 * compares the node time with the stored last firing time; once the gap reaches the interval, the
 * event is marked to fire and the stored time moves forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Algorithms.Tracking;
using Tracking.Common;

namespace Tracking.Server
{
    internal class InZoneDetector : ZoneDetectorBase
    {
        public InZoneDetector(TrackingAlertZone settings, bool analyticsCanSendVideo)
            : base(settings, analyticsCanSendVideo)
        {
            // A polygon needs at least three points, so fewer throws at construction.
            if (settings.Points.Count < 3)
                throw new ArgumentException("settings.Points.Count < 3");
        }

        public override IReadOnlyList<RawEvent> Process(Trajectory trajectory)
        {
            List<RawEvent> result = new List<RawEvent>();
            if (!_Xxwc1bDmTNj5xYztMk8jj6CgP7s(trajectory))
                return result;

            TrajectoryNode node = trajectory.Nodes.Last();
            bool satisfyCondition = IsInsideZone(node);
            if (!satisfyCondition)
                // объект не находится в зоне
                return result;

            // With a last firing time of 100, an interval of 33 and a node time of 140: 40 >= 33,
            // so this event fires and 140 is stored.
            var timeToFireEvent = (node.Time - _NjTB4VjlyCLdQbhBQTJqgdAhHUQ >= _dE79yMeDXVACSpldDzBaAgQYdAA);
            if (timeToFireEvent)
                _NjTB4VjlyCLdQbhBQTJqgdAhHUQ = node.Time;

            // An event is added even when not due, with the flag set to false.
            RawEvent rawEvent = GetEventInternal(node, trajectory.Id, timeToFireEvent);
            result.Add(rawEvent);
            return result;
        }

        protected bool IsInsideZone(TrajectoryNode node)
        {
            var result = PolygonGeometry._f1hIkFG8H0bH1JzfagOEiZyDWrr(node.ObjPoint, _G4XUJI8b6TOmazCYSrOIYcfeoJK.Points);
            return result;
        }
    }
}
