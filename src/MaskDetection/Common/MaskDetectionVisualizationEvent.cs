/*
 * Event carrying a read-only list of trajectory states. It is excluded from scenarios and shares
 * its EventSource Guid with the alert event.
 */
namespace MaskDetection.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Gardalor.RealTimeFrameProviding;

    [Serializable]
    [Guid("9CF749CE-766C-499F-A137-9668AF63676B")]
    [EventNotUseInScenarios]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("2C3CA5DE-0BDA-41E5-AF97-8E226BA4E444")]
    [GardalorSerializable]
    public sealed class MaskDetectionVisualizationEvent : RawEvent
    {
        public MaskDetectionVisualizationEvent(IReadOnlyList<TrajectoryState> results)
        {
            // Only the reference is stored, so a caller still holding a mutable list can change
            // what Results shows.
            Results = results;
        }

        public IReadOnlyList<TrajectoryState> Results { get; }
    }
}
