using System;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.Detection;
using StreamHelpers;

namespace CameraStreaming
{
    /// <summary>
    /// Reads the camera's reply to the motion-detection result request (<c>/get?mdresult</c>): a reply naming
    /// "no motion", or an empty one, is no motion; any other text is motion.
    /// </summary>
    class ArecontMotionDetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        public ArecontMotionDetectionHelper(ConnectionParameters parameters, Action<Rect[]> onMotion, Action onMotionReset)
            : base(parameters, onMotion, onMotionReset, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string data)
        {
            return !string.IsNullOrWhiteSpace(data) && data.IndexOf("no motion", StringComparison.OrdinalIgnoreCase) < 0;
        }
    }
}
