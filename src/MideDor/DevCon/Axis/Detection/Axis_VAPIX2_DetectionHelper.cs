/*
 * Decides whether motion was detected in one detection area by reading level and threshold values
 * out of VAPIX v2 motion text, overriding the base helper's hook.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Axis.Detection
{
    /// <summary>
    /// Class implements common motion detection functions for Axis cameras with VAPIX v2
    /// </summary>
    internal class Axis_VAPIX2_DetectionHelper : Axis_Base_DetectionHelper
    {
        public Axis_VAPIX2_DetectionHelper(
            ConnectionParameters connectionParameters,
            Action<Rect[]> proccessMDresults,
            Action processNoDetection)
            : base(connectionParameters, proccessMDresults, processNoDetection)
        {
        }


        protected override bool? _ProcessDetectionData(DetectionArea3 area, string rawDetectionData)
        {
            // For area index 3, "group=3; level=40; threshold=25" matches and 40 > 25 gives true;
            // equal values give false.
            var patern = $"group\\s*=\\s*{area.Index};\\s*" +
                "level\\s*=\\s*(?<currentDetectionLevel>\\d+);\\s*" +
                "threshold\\s*=\\s*(?<detectionLevel>\\d+)";
            var match = Regex.Match(rawDetectionData, patern);
            if (!match.Success)
            {
                // Null tells the caller the area had no data, as distinct from no motion.
                return null;
            }

            // \d+ ensures digits only, but a run too long for int makes int.Parse throw.
            var currentDetectionLevel = int.Parse(match.Groups["currentDetectionLevel"].Value);
            var detectionLevel = int.Parse(match.Groups["detectionLevel"].Value);
            return currentDetectionLevel > detectionLevel;
        }
    }
}
