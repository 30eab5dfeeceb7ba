/*
 * Shared base for the realtime and archive thermal alarm drawers, which outline alarm zones with
 * one red two-pixel pen.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Basic.Device.Analysts.ThermalAlarm;

internal abstract class AlarmVisualizerBase : IDisposable
{
    protected static readonly Pen AlarmZonePen = new Pen(Brushes.Red, 2);

    public abstract void Dispose();
    public abstract void UpdateAlarm(CameraBuiltInThermalAlarmEvent cameraBuiltInThermalAlarmEvent);
}
