/*
 * Detector for the channel 0 fog flag, which it reports as a smoke and fog event.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.SmokeAndFogDetection;

internal class FogDetector : AnalystEventDetector
{
    private static readonly Regex DetectionPattern = new Regex(@"Channel.0.FogDetection=(?<detect>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override Regex GetDetectionPattern()
    {
        return DetectionPattern;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        // The event takes no arguments, so fog is raised with no further detail.
        return new CameraBuiltInSmokeAndFogDetectionEvent();
    }
}
