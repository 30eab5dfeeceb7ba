/*
 * Interprets raw motion-detection event text as a three-state result, overriding the base helper's
 * hook: null when the text lacks the VMD3 name or an "active" value, true when that value is 1,
 * and false otherwise.
 */
using System;
using System.Web;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Windows;
using System.Xml.Serialization;

using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.CameraManufacturers;
using System.ServiceModel.Discovery;
using System.Net.Sockets;
using Gardalor.Utilite.Logger;
using System.Xml.Xsl;
using MideDor.DevCon.Axis.Detection;
using MideDor.DevCon.Axis.Detection.Downsampling;
using MideDor.DevCon.Axis.Detection.Algorithm;
using MideDor.DevCon.Axis.Detection.MessageProcessing;

namespace MideDor.DevCon.Axis.Models.Axis_MxxxPxxxQxxxCam.Detection
{
    class Axis_VMD3_DetectionHelper: Axis_Base_DetectionHelper
    {
        private const string MotionDetectionName = "VMD3";
        /// <summary>
        /// Captures the word after Value= in the "active" parameter; for example, Name="active"
        /// Value="1" yields motionState "1".
        /// </summary>
        private const string DetectionParamsPattern = @"Name=""active""\s*Value=""(?<motionState>(\w*))""";

        public Axis_VMD3_DetectionHelper(ConnectionParameters connectionParameters, Action<Rect[]> proccessMDresults, Action processNoDetection):
            base(connectionParameters, proccessMDresults, processNoDetection)
        {
            
        }
        protected override bool? _ProcessDetectionData(DetectionArea area, string rawDetectionData)
        {
            var match = Regex.Match(rawDetectionData, DetectionParamsPattern);
            // Both checks must pass, so text matching the pattern without the VMD3 name still
            // returns null.
            if (!match.Success || !rawDetectionData.Contains(MotionDetectionName))
                return null;

            // The \w* group can capture an empty or non-numeric word, and int.Parse throws
            // FormatException on such a value.
            var motionState = int.Parse(match.Groups["motionState"].Value);

            // Any other integer, such as 0 or 2, gives false.
            if(motionState == 1)
                return true;
            else
                return false;
        }
    }
}
