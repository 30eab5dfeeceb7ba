/*
 * Serializable settings object with two flags, drawing trajectories and drawing object areas, both
 * false until set.
 */
using System;

namespace CameraBuiltInAnalystVisualizers.RealtimeTrackingMetadataVisualizer
{
    // Marked for both .NET and Gardalor serialization; the obsolete warning on the second
    // attribute is suppressed only around it.
    [Serializable]
#pragma warning disable CS0618 // Type or member is obsolete
    [GardalorSerializable]
#pragma warning restore CS0618 // Type or member is obsolete
    internal class RealtimeTrackingVisualizerParams
    {
        public RealtimeTrackingVisualizerParams()
        {
        }

        private bool _isDrawingTrajectories;

        private bool _isDrawingObjectAreas;

        public bool IsDrawingTrajectories
        {
            get { return _isDrawingTrajectories; }
            set { _isDrawingTrajectories = value; }
        }

        public bool IsDrawingObjectAreas
        {
            get { return _isDrawingObjectAreas; }
            set { _isDrawingObjectAreas = value; }
        }        
    }
}
