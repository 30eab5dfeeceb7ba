/*
 * Event type that carries one rectangle giving the area to zoom to; its attributes mark it
 * serializable and control how it is distributed and whether scenarios can use it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace AutoZoom
{
    [Guid("38012539-1799-456B-9257-3FCE915326E6")]
    [Serializable]
    [GardalorSerializable]
    [DistributeEventOnArchiveServer(true, false)]
    [EventNotUseInScenarios]
    public class AutoZoomEvent : RawEvent
    {
        /// <summary>
        /// Прямоугольник с необходимым приближением.
        /// </summary>
        public Rect ZoomRect { get; set; }

        public AutoZoomEvent(Rect zoomRect)
        {
            // Stored as given, with no bounds check here.
            ZoomRect = zoomRect;
        }
    }
}
