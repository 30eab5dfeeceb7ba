using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AudioDetection;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    /// <summary>
    /// Maps a scream audio analytics line on channel 0 to a shout audio event.
    /// </summary>
    internal class ScreamAudioRule : IEventRule
    {
        private static readonly Regex screamPattern = new Regex("Channel.0.AudioAnalytics.Scream=(?<detect>\\S*)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        public override Regex Pattern()
        {
            return screamPattern;
        }

        /// <summary>
        /// The event type is always Shout, whatever text the pattern captures.
        /// </summary>
        public override RawEvent CreateEvent()
        {
            return new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Shout);
        }
    }
}
