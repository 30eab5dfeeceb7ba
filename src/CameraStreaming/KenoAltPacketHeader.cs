/*
 * Parses a transport packet header: a fixed 32-byte prefix with a big-endian payload length,
 * sometimes followed by a frame header that starts with a 4-byte marker. When the marker is
 * present, the frame header's size moves from payload to header. The frame index read from it is
 * kept in a field, so later packets without a marker report the same index.
 */
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.KENO.Models.KenoAlt.Video;
using StreamHelpers;

namespace CameraStreaming
{
    public class KenoAltPacketHeader : CustomHeaderBase
    {
        public KenoAltFrameType FrameType;

        private readonly FrameLengthParser lengthParser = new BigEndianLengthParser();
        private readonly byte[] frameMarker = new byte[] { 0x5A, 0x4C, 0x41, 0x56 /* zlav */};
        private uint frameIndex;

        public override int MinRecievedBytes => 32;

        public override byte[] Signature => new byte[] { 0xBC, 0x00, 0x00, 0x00 };

        public override bool IsCorrect()
        {
            return true;
        }

        protected override void _Initialize(byte[] buffer, int offset)
        {
            var _offset = offset;

            HeaderLength = 32;
            PayloadLength = lengthParser.ReadLength(buffer, _offset + 4);
            PacketLength = PayloadLength + 32;

            _offset += 32;

            IsFirstPacketInFrame = ByteSearch.SequenceEquals(buffer, _offset, frameMarker.Length, frameMarker, 0, frameMarker.Length);

            if (IsFirstPacketInFrame)
            {
                ParseFrameHeader(buffer, _offset);
            }

            FrameIndex = frameIndex;
        }

        private void ParseFrameHeader(byte[] buffer, int offset)
        {
            FrameType = (KenoAltFrameType)buffer[offset + 4];

            // I-frames carry a 32-byte frame header and all other types 24. An I-frame packet with
            // payload 1000 ends with HeaderLength 64 and PayloadLength 968, and FrameLength also
            // has 32 subtracted.
            var specificHeaderLen = FrameType == KenoAltFrameType.FrameTypeI ? 32 : 24;

            HeaderLength += specificHeaderLen;
            PayloadLength -= specificHeaderLen;

            frameIndex = lengthParser.ReadIndex(buffer, offset + 8);
            FrameLength = lengthParser.ReadLength(buffer, offset + 12) - specificHeaderLen;
        }
    }
}
