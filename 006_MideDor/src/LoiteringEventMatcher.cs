/*
 * Recognises the channel-0 video-analytics loitering line, with the detect group capturing the
 * text after the equals sign, and supplies an area loitering event built from an empty point list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;

internal class LoiteringEventMatcher : AnalystEventDetector
{
    private static readonly Regex RawExpression = new Regex("Channel.0.VideoAnalytics.Loitering=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);


    public override Regex GetDetectionPattern()
    {
        return RawExpression;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        return new CameraBuiltInAreaLoiteringEvent(new List<PointF>(0));
    }
}
