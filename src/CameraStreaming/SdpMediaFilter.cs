/*
 * Gives the base SDP filter video and audio media-line patterns, with spaces allowed around '=',
 * and accepts every line.
 */
using StreamHelpers;

namespace CameraStreaming
{
    class SdpMediaFilter : SdpPatternFilterBase
    {
        public SdpMediaFilter() : base("m\\s?=\\s?video", "m\\s?=\\s?audio") { }

        protected override bool AcceptsVideoLine(string a)
        {
            return true;
        }

        public override bool AcceptsAudioLine(string a)
        {
            return true;
        }
    }
}
