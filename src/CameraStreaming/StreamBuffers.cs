/*
 * Holds a stream type, a payload and header, padding and footer byte arrays. Each constructor call
 * overwrites a static reference, so GetCurrentInstance returns the most recently created instance,
 * or null before any exists.
 */
using MideDor.DevCon.Novus.Models.Video;
using MideDor.DevCon.Vidigi.Basic.Video;

namespace CameraStreaming
{
    public class StreamBuffers
    {
        /* Fields */
        private static object currentInstance;
        public VdgStreamType StreamType;
        public byte[] Payload;
        public byte[] HeaderBytes = new byte[] { 5 };
        /// <summary>
        /// A single zero byte.
        /// </summary>
        public byte[] PaddingBytes = new byte[1];
        public byte[] FooterBytes = new byte[] { 6 };

        /* Methods */
        public static object GetCurrentInstance()
        {
            return currentInstance;
        }

        /* Constructors */
        public StreamBuffers()
        {
            currentInstance = this;
        }
    }
}
