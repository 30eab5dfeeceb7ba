/*
 * Event with separate lists of fire and smoke rectangles for drawing, exposed only as read-only
 * views.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace SmokeFireDetectorLogic
{
    [GuidAttribute("A978E433-F749-4A67-8919-7655E93034C1")]
    [Serializable]
    [GardalorSerializable]
    [EventNotUseInScenarios]
    [EventSource("F41B3543-2738-4D8B-9FCE-E2399A7E9220")]
    [DistributeEventOnArchiveServer(true, false)]
    public class SmokeFireVisualisationEvent : RawEvent
    {
        private readonly List<Rect> _fireRects;
        private readonly List<Rect> _smokeRects;

        public SmokeFireVisualisationEvent(List<Rect> fireRects, List<Rect> smokeRects)
        {
            // The lists are stored as passed, not copied and not checked for null, so later
            // changes by the caller show through FireRects and SmokeRects.
            _fireRects = fireRects;
            _smokeRects = smokeRects;
        }

        public IReadOnlyList<Rect> FireRects => _fireRects;
        public IReadOnlyList<Rect> SmokeRects => _smokeRects;
    }
}
