using System;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Axis.Detection
{
    /// <summary>
    /// The Axis detection helpers' base (Axis_VAPIX2_DetectionHelper, the VMD3 ones): a camera's motion areas, each
    /// detection message run against every area; the areas are set once (no updating thread).
    /// </summary>
    internal abstract class Axis_Base_DetectionHelper : DetectionBaseHelper<string, DetectionArea3>
    {
        protected Axis_Base_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> proccessMDresults,
            Action processNoDetection)
            : base(connectionParameters, proccessMDresults, processNoDetection, false)
        {
        }
    }
}
