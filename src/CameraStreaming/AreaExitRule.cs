/*
 * Recognises the camera's area-exiting analytics line in event text and supplies the area exit
 * event to raise when that line matches.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    internal class AreaExitRule : AnalystEventDetector
    {
        /// <summary>
        /// Dots are unescaped and match any character; the detect group takes the non-whitespace
        /// text after the equals sign.
        /// </summary>
        private static readonly Regex exitingPattern = new Regex("Channel.0.VideoAnalytics.Exiting=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public override Regex GetDetectionPattern()
        {
            return exitingPattern;
        }

        public override RawEvent GetCameraBuiltInAnalystEvent()
        {
            // The event gets an empty point list, so it carries no coordinates.
            return new CameraBuiltInAreaExitingEvent(new List<System.Drawing.PointF>());
        }
    }
}
