/*
 * Event that carries per-trajectory states together with the alert zones, so both can be drawn
 * together. It is excluded from scenarios, and the plugin registers it with the host at
 * initialization. Both lists are stored as passed, without copying.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;
using CommonTools.Algorithms.Tracking;
using HardHatDetection.Common.TrajectoryStates;

namespace HardHatDetection.Common.Events
{
    [Serializable]
    [EventSource("AC4507D5-3F91-43B2-BD43-7832E7A984AD")]
    [Guid("9CE2EF5A-1805-4BD5-91E2-BF886E68158C")]
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    public sealed class TrajectoryStateVisualizationEvent : RawEvent
    {
        public TrajectoryStateVisualizationEvent(IReadOnlyList<TrajectoryState> states, IReadOnlyList<AlertZone> alertZones)
        {
            States = states;
            AlertZones = alertZones;
        }

        public IReadOnlyList<TrajectoryState> States { get; }

        public IReadOnlyList<AlertZone> AlertZones { get; }
    }
}
