/*
 * Detector for the channel 0 shock flag, which it reports as a tampering event.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.Tampering;

internal class ShockDetector : AnalystEventDetector
{
    /// <summary>
    /// The detect group captures the non-space value after the equals sign; the dots match any
    /// character.
    /// </summary>
    private static readonly Regex DetectionPattern = new Regex(@"Channel.0.ShockDetection=(?<detect>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override Regex GetDetectionPattern()
    {
        return DetectionPattern;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        // The shock flag maps to the ShockDetection tampering type.
        return new CameraBuiltInTamperingEvent(TamperingType.ShockDetection);
    }
}
