/*
 * Holds a stream type together with extra keys and two fixed default keys.
 */
using MideDor.DevCon.SimpleIP.Models.Simpleip.Video;

namespace CameraStreaming
{
    public class StreamKeyHolder
    {
        public Simpleip_SPC600SStreamType StreamType;
        public int[] ExtraKeys;
        public int[] DefaultKeys = new int[] { 0x47504A4D, 0x34363248 };
    }
}
