/*
 * Matches the camera's scream audio analytics line, Channel.0.AudioAnalytics.Scream=value, and
 * supplies the audio detection event raised for it.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AudioDetection;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    internal class ScreamAudioRule : AnalystEventDetector
    {
        /// <summary>
        /// Unescaped dots match any character, and the detect group takes the non-whitespace text
        /// after the equals sign.
        /// </summary>
        private static readonly Regex screamPattern = new Regex("Channel.0.AudioAnalytics.Scream=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public override Regex GetDetectionPattern()
        {
            return screamPattern;
        }

        /// <summary>
        /// The event type is always Scream, whatever text the pattern captures.
        /// </summary>
        public override RawEvent GetCameraBuiltInAnalystEvent()
        {
            return new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Scream);
        }
    }
}
