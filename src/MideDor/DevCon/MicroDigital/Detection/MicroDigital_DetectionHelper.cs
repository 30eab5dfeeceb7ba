using System;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.MicroDigital.Detection
{
    /// <summary>
    /// The MicroDigital camera's motion detection: MicroDigitalSourceBase hands it the detection byte of each frame
    /// header (byte 43); a byte other than zero is motion in the camera's frame.
    /// </summary>
    public class MicroDigital_DetectionHelper : DetectionBaseHelper<int, IAlarmArea>
    {
        public MicroDigital_DetectionHelper(ConnectionParameters conParams, Action<Rect[]> processMDresults,
            Action processNoDetection)
            : base(conParams, processMDresults, processNoDetection, false)
        { }

        protected override bool? _ProcessDetectionData(IAlarmArea area, int rawDetectionData)
        {
            return rawDetectionData != 0;
        }
    }
}
