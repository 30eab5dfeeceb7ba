namespace Gardalor.IpDevices
{
    /// <summary>
    /// What a channel's stream carries, as the decoding system asks it (FrameDecodingBase gives only video streams'
    /// frames picture buffers).
    /// </summary>
    public static class ChannelStreamTypesExtensions
    {
        private const ChannelStreamTypes NotVideo =
            ChannelStreamTypes.AudioAndPanorama | ChannelStreamTypes.Sound | ChannelStreamTypes.SoundMainStream |
            ChannelStreamTypes.SoundAltStream | ChannelStreamTypes.AudioDirect | ChannelStreamTypes.MdStream |
            ChannelStreamTypes.IO | ChannelStreamTypes.MotionDetector | ChannelStreamTypes.InputSignals |
            ChannelStreamTypes.Event;

        /// <summary>
        /// A picture stream: none of the sound, detector, input or event streams.
        /// </summary>
        public static bool IsVideo(this ChannelStreamTypes streamType)
        {
            return streamType != ChannelStreamTypes.None && (streamType & NotVideo) == 0;
        }
    }
}
