/*
 * Serializable event that wraps one ZoneInfo, read back through Zone; unlike the other shelf
 * events it is not sealed and lacks saving, HTTP API and naming attributes.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

namespace ShelfFullness.Common.Events
{
    [DistributeEventOnArchiveServer(true, false)]
    [GardalorSerializable]
    [Guid("F9B0AE79-2FBF-4536-84C5-F5BC6F61455F")]
    [Serializable]
    public class ShelfVisualizationEvent : RawEvent
    {
        private readonly ZoneInfo _zone;

        public ShelfVisualizationEvent(ZoneInfo zone)
        {
            _zone = zone;
        }

        public ZoneInfo Zone => _zone;
    }
}
