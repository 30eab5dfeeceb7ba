/*
 * Detector for the channel 0 audio analytics scream flag, which it maps to a scream audio event.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AudioDetection;

internal class ScreamDetector : AnalystEventDetector
{
    /// <summary>
    /// The detect group captures the non-space value after the equals sign; the dots match any
    /// character.
    /// </summary>
    private static readonly Regex DetectionPattern = new Regex(@"Channel.0.AudioAnalytics.Scream=(?<detect>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override Regex GetDetectionPattern()
    {
        return DetectionPattern;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        // The Scream flag is reported as a scream.
        return new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Scream);
    }
}
