using System;
using System.Text.RegularExpressions;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Sony.Models.SNC.Detection
{
    /// <summary>
    /// MotionAlarmStream hands it each part of the camera's "/command/alarmdata.cgi?interval=1" stream as text. Read as the
    /// same vendor's object-detection stream is (ObjectDetectionProvider: "name=value" pairs split at CR, a value above 0 is a
    /// triggered zone), a part with any value above 0 is motion over the whole frame, any other part its end.
    /// </summary>
    internal class SncMotionDetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        public SncMotionDetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> onMotion, Action onMotionEnd)
            : base(connectionParameters, onMotion, onMotionEnd, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string alarmData)
        {
            foreach (Match value in Regex.Matches(alarmData, @"(?<==)\d+"))
                if (int.Parse(value.Value) > 0)
                    return true;
            return false;
        }
    }
}
