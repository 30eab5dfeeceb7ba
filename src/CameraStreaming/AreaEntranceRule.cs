/*
 * Recognises the camera's area-entering analytics line in event text and supplies the area
 * entrance event to raise when that line matches.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    internal class AreaEntranceRule : AnalystEventDetector
    {
        /// <summary>
        /// The unescaped dots match any character, and the detect group captures all non-whitespace
        /// text after the equals sign.
        /// </summary>
        private static readonly Regex enteringPattern = new Regex("Channel.0.VideoAnalytics.Entering=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public override Regex GetDetectionPattern()
        {
            return enteringPattern;
        }

        public override RawEvent GetCameraBuiltInAnalystEvent()
        {
            // The event is built with an empty point list; no area coordinates come from the
            // matched text.
            return new CameraBuiltInAreaEntranceEvent(new List<System.Drawing.PointF>());
        }
    }
}
