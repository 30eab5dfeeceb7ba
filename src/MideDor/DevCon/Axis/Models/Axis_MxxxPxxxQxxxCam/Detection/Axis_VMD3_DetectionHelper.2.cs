/*
 * Reads raw motion-detection text for one area and reports a tri-state result. It returns null
 * when the text lacks the "active" name/value pair or the "VMD3" marker. It returns true when the
 * value is 1 and false for any other integer.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Detection;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection
{
    class Axis_VMD3_DetectionHelper
        : Axis_Base_DetectionHelper
    {
        const string MotionDetectionName = "VMD3";

        // лингвистические переменные состояний детектирования
        const string DetectionParamsPattern = @"Name=""active""\s*" +
                                              @"Value=""(?<motionState>(\w*))""";

        public Axis_VMD3_DetectionHelper(ConnectionParameters connectionParameters,
            Action<Rect[]> proccessMDresults, Action processNoDetection)
            : base(connectionParameters, proccessMDresults, processNoDetection)
        {
        }

        /// <summary>
        /// Both the pattern match and the marker check must pass before the value is parsed.
        /// </summary>
        protected override bool? _ProcessDetectionData(DetectionArea3 area, string rawDetectionData)
        {
            Match detectionMatch = Regex.Match(rawDetectionData, DetectionParamsPattern);
            if (detectionMatch.Success == false || !rawDetectionData.Contains(MotionDetectionName))
                return null;

            // The \w* capture can hold non-digits or be empty, and int.Parse throws on those
            // values instead of returning false.
            var motionState = int.Parse(detectionMatch.Groups["motionState"].Value);
            if(motionState == 1)
                return true;
            return false;
        }
    }
}
