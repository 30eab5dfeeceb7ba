using System;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Beward.Models.BDR6V.Detection
{
    /// <summary>
    /// One channel's motion detection of the Beward BDR-6V/8V recorder (used by BewardBdr6vProvider): the provider hands it the
    /// detection byte of each of the channel's packet headers (byte 28); a byte other than zero is motion in the channel's
    /// frame.
    /// </summary>
    internal class Beward_BDR_DetectionHelper : DetectionBaseHelper<byte, IAlarmArea>
    {
        public Beward_BDR_DetectionHelper(ConnectionParameters conParams, int channelIndex, Action<Rect[]> processMDresults,
            Action processNoDetection)
            : base(conParams, processMDresults, processNoDetection, false)
        {
        }

        protected override bool? _ProcessDetectionData(IAlarmArea area, byte rawDetectionData)
        {
            return rawDetectionData != 0;
        }
    }
}
