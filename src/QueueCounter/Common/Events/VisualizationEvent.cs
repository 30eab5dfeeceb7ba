/*
 * Event carrying one ZoneInfo snapshot. It is not sealed, so DebugVisualizationEvent can add head
 * rectangles on top of it.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace QueueCounter.Common.Events
{
    [DistributeEventOnArchiveServer]
    [Serializable]
    [GardalorSerializable]
    [Guid("4C1A8F73-7A9E-4D7E-B862-C79A754D6DB2")]
    public class VisualizationEvent : RawEvent
    {
        public ZoneInfo Zone { get; }

        public VisualizationEvent(ZoneInfo zone)
        {
            Zone = zone;
        }
    }
}
