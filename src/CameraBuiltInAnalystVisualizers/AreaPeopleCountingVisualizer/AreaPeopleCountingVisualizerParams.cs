/*
 * Holds the serializable per-visualizer switch for area drawing; it defaults to false.
 */
using System;

#pragma warning disable 1591

namespace CameraBuiltInAnalystVisualizers.AreaPeopleCountingVisualizer
{
    [Serializable]
    [GardalorSerializable]
    public class AreaPeopleCountingVisualizerParams
    {
        public bool IsAreasVisualizationEnabled { get; set; }
    }
}
