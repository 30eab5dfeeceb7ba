using System;
using System.Text.RegularExpressions;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.EverFocus.Models.EverFocus_EAN2350.Detection
{
    /// <summary>
    /// EverFocusMotionStream hands it each part of the camera's "/cgi-bin/admin/eventdata.cgi?action=monitor&amp;group=Motion"
    /// stream as text. Read as the same camera's inputs' text is (EverFocus_EAN2350_IOBaseHelper: "InputN=S"), a part
    /// "MotionN=S" with a state other than 0 is motion over the whole frame, any other part its end.
    /// </summary>
    internal class EverFocus_EAN2350_DetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        public EverFocus_EAN2350_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> onMotion, Action onMotionEnd)
            : base(connectionParameters, onMotion, onMotionEnd, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string motionData)
        {
            Match state = Regex.Match(motionData, @"(?<=Motion\d*=)(\d+)");
            return state.Success && int.Parse(state.Value) != 0;
        }
    }
}
