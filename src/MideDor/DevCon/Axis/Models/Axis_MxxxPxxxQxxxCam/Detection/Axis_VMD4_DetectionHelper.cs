using System;
using System.Text.RegularExpressions;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Detection;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection
{
    /// <summary>
    /// The Axis M/P/Q RTSP streams make it when the camera's newest running motion application is VMD 4, and hand it each
    /// metadata chunk as text. The VMD3 helper's form. VMD 4 reports its profiles' state under the event topic
    /// CameraApplicationPlatform/VMD/Camera{N}Profile{M}, and all profiles together under Camera{N}ProfileANY, with the same
    /// "active" item; that one is read, for the helper's area.
    /// </summary>
    class Axis_VMD4_DetectionHelper : Axis_Base_DetectionHelper
    {
        private const string DetectionParamsPattern = @"VMD/Camera\d+ProfileANY\b.*?Name=""active""\s*Value=""(?<motionState>\w*)""";

        public Axis_VMD4_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> proccessMDresults,
            Action processNoDetection)
            : base(connectionParameters, proccessMDresults, processNoDetection)
        {
        }

        protected override bool? _ProcessDetectionData(DetectionArea3 area, string rawDetectionData)
        {
            // Text without a VMD 4 state (other events, the call state) says nothing about motion: null.
            var match = Regex.Match(rawDetectionData, DetectionParamsPattern, RegexOptions.Singleline);
            if (!match.Success)
                return null;

            return match.Groups["motionState"].Value == "1";
        }
    }
}
