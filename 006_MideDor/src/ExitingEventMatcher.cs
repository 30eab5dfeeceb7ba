/*
 * Recognises the channel-0 video-analytics exiting line, with the detect group capturing the text
 * after the equals sign, and supplies an area exiting event built from an empty point list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;

internal class ExitingEventMatcher : AnalystEventDetector
{
    private static readonly Regex RawExpression = new Regex("Channel.0.VideoAnalytics.Exiting=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);


    public override Regex GetDetectionPattern()
    {
        return RawExpression;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        return new CameraBuiltInAreaExitingEvent(new List<PointF>(0));
    }
}
