/*
 * Parses a fixed-layout binary packet header into fields and defines a video sub-stream that
 * attaches a motion detector. RtpHeader3 reads big-endian integers from a byte array at a given
 * start index. MotionDetectionStream builds its detector in the constructor from the base class's
 * stream and two callbacks.
 */
using Gardalor.RealTimeFrameProviding;
namespace CameraStreaming
{
    /// <summary>
    /// Header of a packet of the camera's stream
    /// </summary>
    public class RtpHeader3
    {
        public int Size;
        public byte Channel;
        public int Offset;
        public int Flags;
        public int Crc;
        public int Timestamp;
        public int Sequence;
        /// <summary>
        /// Reads 24 bytes from startIndex, so the array must hold at least startIndex + 24 bytes;
        /// bytes 8 and 9 go into no field.
        /// </summary>
        public RtpHeader3(byte[] packet, int startIndex)
        {
            // Multi-byte fields are big-endian: bytes 00 00 01 00 give Size 256. A first byte of
            // 0x80 or more makes the int negative.
            Size = (int)(packet[startIndex] << 24 | packet[startIndex + 1] << 16 | packet[startIndex + 2] << 8 | packet[startIndex + 3]);
            Channel = (byte)packet[startIndex + 4];
            // Offset comes from three bytes, so it ranges from 0 to 16777215.
            Offset = (int)(packet[startIndex + 5] << 16 | packet[startIndex + 6] << 8 | packet[startIndex + 7]);
            Flags = (int)(packet[startIndex + 10] << 8 | packet[startIndex + 11]);
            Timestamp = (int)(packet[startIndex + 12] << 24 | packet[startIndex + 13] << 16 | packet[startIndex + 14] << 8 | packet[startIndex + 15]);
            Sequence = (int)(packet[startIndex + 16] << 24 | packet[startIndex + 17] << 16 | packet[startIndex + 18] << 8 | packet[startIndex + 19]);
            Crc = (int)(packet[startIndex + 20] << 24 | packet[startIndex + 21] << 16 | packet[startIndex + 22] << 8 | packet[startIndex + 23]);
        }
    }
    /// <summary>
    /// Video sub-stream with motion detection
    /// </summary>
    public class MotionDetectionStream : SubStreamBase
    {
        /// <summary>
        /// Video Processing Process
        /// </summary>
        /// <param name="parameters"></param>
        public MotionDetectionStream(ConnectionParameters parameters, SubStreamParameters sbp)
          : base(parameters, sbp)
        {
            var jh = new MotionDetector2(GetStream(), gotNewImage, motionEnded);
            // The detector gets a fixed source size of 1280 by 1024. Nothing here reads the
            // sub-stream parameters to set it.
            jh.SetSourceWidth(1280);
            jh.SetSourceHeight(1024);
            MdHelper = jh;
        }
    }
}
