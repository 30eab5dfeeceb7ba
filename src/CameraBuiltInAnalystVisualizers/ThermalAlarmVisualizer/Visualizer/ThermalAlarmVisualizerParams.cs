/*
 * Serializable settings holding one flag that turns live alarm zone drawing on; it defaults to
 * false and the visualizer's menu item writes it.
 */
using System;

namespace CameraBuiltInAnalystVisualizers.ThermalAlarmVisualizer.Visualizer
{
    [Serializable]
#pragma warning disable CS0618 // Type or member is obsolete
    [GardalorSerializable]
#pragma warning restore CS0618 // Type or member is obsolete
    internal class ThermalAlarmVisualizerParams
    {
        private bool _isAlarmZoneDrawingEnabled;


        public bool IsAlarmZoneDrawingEnabled
        {
            get { return _isAlarmZoneDrawingEnabled; }
            set { _isAlarmZoneDrawingEnabled = value; }
        }
    }
}
