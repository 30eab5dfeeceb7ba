/*
 * Motion detection helper that reports activity when the detection text contains md=active or
 * md#=active in any letter case; the alarm area argument is not used.
 */
using System;
using System.Windows;
using System.Text.RegularExpressions;
using StreamHelpers;
using Basic.Device.Alarm.Detection;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming     {
    class MotionDetectionHelper7 : Basic.Device.Alarm.Detection.DetectionBaseHelper<string, IAlarmArea>
    {
        public MotionDetectionHelper7(ConnectionParameters parameters, Action<Rect[]> addZonesAction, Action freeResourcesAction) :
            base(parameters, addZonesAction, freeResourcesAction, false)
        {
        }
        protected override bool? _ProcessDetectionData(IAlarmArea p, string data)
        {
            // The result is always true or false and never null, although the return type allows
            // null.
            return Regex.Match(data, @"md#?=active",
                RegexOptions.IgnoreCase).Success;
        }
    }
}
