/*
 * Detector for the plain channel 0 audio detection flag; it reports this as a tone detection audio
 * event.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AudioDetection;

internal class AudioDetector : AnalystEventDetector
{
    /// <summary>
    /// Unlike the other audio patterns, this key has no AudioAnalytics segment.
    /// </summary>
    private static readonly Regex DetectionPattern = new Regex(@"Channel.0.AudioDetection=(?<detect>\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public override Regex GetDetectionPattern()
    {
        return DetectionPattern;
    }

    public override RawEvent GetCameraBuiltInAnalystEvent()
    {
        return new CameraBuiltInAudioDetectionEvent(AudioDetectionType.ToneDetection);
    }
}
