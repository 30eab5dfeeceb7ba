/*
 * Matches the camera's explosion audio analytics line, Channel.0.AudioAnalytics.Explosion=value,
 * and supplies the audio detection event raised for it.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AudioDetection;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    internal class ExplosionAudioRule : AnalystEventDetector
    {
        /// <summary>
        /// The detect group captures all non-whitespace text after the equals sign; the unescaped
        /// dots match any character.
        /// </summary>
        private static readonly Regex explosionPattern = new Regex("Channel.0.AudioAnalytics.Explosion=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public override Regex GetDetectionPattern()
        {
            return explosionPattern;
        }

        /// <summary>
        /// The event type is always Explosion, whatever text the pattern captures.
        /// </summary>
        public override RawEvent GetCameraBuiltInAnalystEvent()
        {
            return new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Explosion);
        }
    }
}
