/*
 * Detector for the channel 0 defocus flag, which it reports as a tampering event.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.Tampering;

internal class DefocusDetector : AnalystEventDetector
{
    private static readonly Regex DetectionPattern = new Regex(@"Channel.0.DefocusDetection=(?<detect>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override Regex GetDetectionPattern()
    {
        return DetectionPattern;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        // Defocus has its own pattern but is raised with the viewpoint change tampering type.
        return new CameraBuiltInTamperingEvent(TamperingType.ViewpointChange);
    }
}
