using System;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.AVTech.IO
{
    /// <summary>
    /// The AVTech cameras' motion detection (AvtechRtspStream hands it the digits after "MOTION:" in each chunk of the RTSP
    /// stream, empty when a chunk has none). Written (part aviosys25) from the other version of the plug-in's helper
    /// (CameraStreaming/MideDor.2.cs DataPresenceDetector): motion while the chunks carry the marker, its end 6 s after
    /// the last one.
    /// </summary>
    internal class AVTech_DetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        private const int MotionEndTimeoutMs = 6000;

        private bool _isStarted;
        private int _lastMotionTicks;

        protected override bool IsNullableDataAllowed => true;

        public AVTech_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> onMotion, Action onMotionEnd)
            : base(connectionParameters, onMotion, onMotionEnd, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string motionData)
        {
            if (!string.IsNullOrEmpty(motionData))
            {
                _isStarted = true;
                _lastMotionTicks = Environment.TickCount;
                return true;
            }
            if (_isStarted && unchecked(Environment.TickCount - _lastMotionTicks) >= MotionEndTimeoutMs)
            {
                _isStarted = false;
                return false;
            }
            return null;
        }
    }
}
