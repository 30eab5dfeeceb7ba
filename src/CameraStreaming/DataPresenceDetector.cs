using System;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    internal class DataPresenceDetector : DetectionBaseHelper<string, IAlarmArea>
    {
        bool IsStarted;
        int? StartTime;

        protected override bool IsNullableDataAllowed => true;

        public DataPresenceDetector(ConnectionParameters conParams, Action<Rect[]> onRectCallback, Action onLib1Start)
            : base(conParams, onRectCallback, onLib1Start, false)
        {
            IsStarted = false;
        }

        protected override bool? _ProcessDetectionData(IAlarmArea evt, string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                IsStarted = true;
                StartTime = Environment.TickCount;
                return true;
            }
            if (IsStarted && unchecked(Environment.TickCount - StartTime.Value) >= 6000)
            {
                IsStarted = false;
                return false;
            }
            return null;
        }
    }
}
