/*
 * Recognises the channel-0 video-analytics intrusion line, with the detect group capturing the
 * non-whitespace text after the equals sign, and supplies an intrusion detection event built from
 * an empty point list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;

internal class IntrusionEventMatcher : AnalystEventDetector
{
    private static readonly Regex RawExpression = new Regex("Channel.0.VideoAnalytics.Intrusion=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);


    public override Regex GetDetectionPattern()
    {
        return RawExpression;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        return new CameraBuiltInIntrusionDetectionEvent(new List<PointF>(0));
    }
}
