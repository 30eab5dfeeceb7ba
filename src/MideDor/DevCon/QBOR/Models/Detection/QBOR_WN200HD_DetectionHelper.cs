using System;
using System.Linq;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.QBOR.Models.Detection
{
    /// <summary>
    /// The WN-200HD cameras' motion detection (MotionDetectionProvider hands it each part of the camera's
    /// "/motion/modata.cgi" multipart stream as text). What a part holds no file says: a part holding a non-zero digit
    /// is taken as motion over the whole frame, a part without one as its end.
    /// </summary>
    internal class QBOR_WN200HD_DetectionHelper : DetectionBaseHelper<string, IAlarmArea>
    {
        public QBOR_WN200HD_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> onMotion, Action onMotionEnd)
            : base(connectionParameters, onMotion, onMotionEnd, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, string motionData)
        {
            return motionData.Any(c => c >= '1' && c <= '9');
        }
    }
}
