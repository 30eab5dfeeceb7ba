using System;
using System.Linq;
using System.Windows;
using Basic.Device.Alarm;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    /// <summary>
    /// ArecontAlarmSubStream hands it each reply of the camera's "/get?mdresult" page. No file gives the reply's layout,
    /// so the plainest its use implies: motion while the reply holds a non-zero digit (a zone's result), none while it
    /// holds none; an empty reply tells nothing.
    /// </summary>
    internal class ArecontMotionDetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        public ArecontMotionDetectionHelper(ConnectionParameters conParams, Action<Rect[]> onMotion, Action onNoMotion)
            : base(conParams, onMotion, onNoMotion, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string message)
        {
            if (String.IsNullOrEmpty(message))
                return null;
            return message.Any(c => c >= '1' && c <= '9');
        }
    }
}
