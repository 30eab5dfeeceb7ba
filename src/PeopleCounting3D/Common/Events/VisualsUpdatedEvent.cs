/*
 * Raw event carrying trajectory and contour arrays as passed; both element types compare point
 * coordinates with a 0.001 tolerance.
 */
namespace PeopleCounting3D.Common.Events
{
    using System;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("EB0CA65A-625A-4CAF-A1DA-EA3EBA7BF0CE")]
    [EventNotUseInScenarios]
    [GardalorSerializable]
    public class VisualsUpdatedEvent : RawEvent
    {
        public VisualsUpdatedEvent(Trajectory[] trajectories, Contour[] contours)
        {
            Trajectories = trajectories;
            Contours = contours;
        }

        public Trajectory[] Trajectories { get; }

        public Contour[] Contours { get; }
    }
}
