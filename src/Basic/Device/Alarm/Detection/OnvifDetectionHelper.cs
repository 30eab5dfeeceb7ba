/*
 * Reads detection state from ONVIF payload bytes, without a refresh thread, so the base class
 * keeps its single default area.
 */
using System;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

namespace Basic.Device.Alarm.Detection
{
    public class OnvifDetectionHelper : DetectionBaseHelper<ByteDataChunk, IAlarmArea>
    {
        public OnvifDetectionHelper(ConnectionParameters conParams, Action<Rect[]> proccessMDresults,
            Action processNoDetection)
            : base(conParams, proccessMDresults, processNoDetection, false)
        { }

        protected override bool? _ProcessDetectionData(IAlarmArea area, 
            ByteDataChunk rawDetectionData)
        {
            // Only the chunk's own range is decoded as UTF-8, and the area argument is not used,
            // so every area gets the same nullable verdict from MotionStateParser.
            var payloadText = System.Text.Encoding.UTF8.GetString(rawDetectionData.Buffer, 
                rawDetectionData.BeginOffset, rawDetectionData.Length);
            return MotionStateParser.IsLaneBusy(payloadText);
        }
    }
}
