/*
 * Visualization event that carries head rectangles alongside the zone snapshot. The list passed in
 * is kept as the same instance, not copied.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace QueueCounter.Common.Events
{
    [DistributeEventOnArchiveServer]
    [Serializable]
    [GardalorSerializable]
    [Guid("66471C06-2100-44B9-9AB1-9685C56FD85F")]
    public sealed class DebugVisualizationEvent : VisualizationEvent
    {
        public IReadOnlyList<Rect> Heads { get; }

        public DebugVisualizationEvent(IReadOnlyList<Rect> heads, ZoneInfo zone) : base(zone)
        {
            Heads = heads;
        }
    }
}
