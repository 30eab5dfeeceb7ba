/*
 * Turns each raw detection data chunk into a yes/no motion result taken from a single byte.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.ViewModels.LiveSettings;
using Basic.Device.Alarm.Detection;
using Basic.Deprecated;
using System;
using System.Windows;
using StreamHelpers;

namespace CameraStreaming
{
    public class MotionDetectionHelper3 : DetectionBaseHelper<Basic.Data.ByteDataChunk, IAlarmArea>
    {
        public MotionDetectionHelper3(
            ConnectionParameters connectionSettings,
            Action<Rect[]> onDetected,
            Action onReset)
            : base(connectionSettings, onDetected, onReset, false)
        {
        }

        protected override bool IsNullableDataAllowed => true;

        /// <summary>
        /// A null segment yields null, which IsNullableDataAllowed permits. Otherwise a nonzero
        /// byte at index 20 means detected. The area argument is not read.
        /// </summary>
        protected override bool? _ProcessDetectionData(IAlarmArea detectionData, Basic.Data.ByteDataChunk segment)
        {
            if (segment == null) return null;
            return segment[20] != (byte)0;
        }
    }
}
