using System;
using System.Windows;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The LG L-series camera's motion detection: VH_RealTimeFrameProviding_dH265 hands it the detection byte of each
/// metadata chunk (byte 9); a byte other than zero is motion in the camera's frame.
/// </summary>
public class LG_LSeries_DetectionHelper : DetectionBaseHelper<byte, IAlarmArea>
{
    public LG_LSeries_DetectionHelper(ConnectionParameters conParams, Action<Rect[]> processMDresults,
        Action processNoDetection)
        : base(conParams, processMDresults, processNoDetection, false)
    { }

    protected override bool? _ProcessDetectionData(IAlarmArea area, byte rawDetectionData)
    {
        return rawDetectionData != 0;
    }
}
