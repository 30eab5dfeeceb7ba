/*
 * Detector for the channel 0 video analytics appearing flag, which it reports as an area appearing
 * event.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;

internal class AreaAppearingDetector : AnalystEventDetector
{
    /// <summary>
    /// The unescaped dots match any character, and the detect group takes every non-space character
    /// after the equals sign.
    /// </summary>
    private static readonly Regex DetectionPattern = new Regex(@"Channel.0.VideoAnalytics.Appearing=(?<detect>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override Regex GetDetectionPattern()
    {
        return DetectionPattern;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        // No region points are known here, so the event carries an empty list.
        return new CameraBuiltInAreaAppearingEvent(new List<PointF>()); 
    }
}
