/*
 * Detector for the channel 0 video analytics passing flag, which it reports as a line crossing
 * event.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.LineCrossing;

internal class LineCrossingDetector : AnalystEventDetector
{
    private static readonly Regex DetectionPattern = new Regex(@"Channel.0.VideoAnalytics.Passing=(?<detect>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override Regex GetDetectionPattern()
    {
        return DetectionPattern;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        // Passes 0 and the flag as read now, so the event reflects IsActive at build time,
        // including the lapse after the timeout.
        return new Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent(0, IsActive);
    }
}
