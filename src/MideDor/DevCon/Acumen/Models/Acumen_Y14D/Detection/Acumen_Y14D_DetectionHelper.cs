using System;
using System.Text.RegularExpressions;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Acumen.Models.Acumen_Y14D.Detection
{
    /// <summary>
    /// DetectionDataProvider hands it each part of the camera's "/getalarmmotion" stream as text. A part whose "motion" is
    /// followed by a number other than 0 is motion over the whole frame, any other part its end.
    /// </summary>
    internal class Acumen_Y14D_DetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        public Acumen_Y14D_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> onMotion, Action onMotionEnd)
            : base(connectionParameters, onMotion, onMotionEnd, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string motionData)
        {
            Match state = Regex.Match(motionData, @"motion\D*(\d+)", RegexOptions.IgnoreCase);
            return state.Success && int.Parse(state.Groups[1].Value) != 0;
        }
    }
}
