using System;
using System.IO;
using System.Linq;
using MideDor.DevCon.Beward.Models.B_Series.Video;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issue 31, with 24), part devPZ3 (session 15): the stream readers and packet parsers of 006_MideDor/src
    // (P-R) that came in: the frame reader that hands on each read whole, the B-series camera's packet, frame and
    // frame-descriptor headers and the audio descriptor they read, each over a camera's bytes laid out as they parse them.
    public class DevPZ3Tests
    {
        private static void PutInt(byte[] buffer, int index, int value)
        {
            buffer[index] = (byte)value;
            buffer[index + 1] = (byte)(value >> 8);
            buffer[index + 2] = (byte)(value >> 16);
            buffer[index + 3] = (byte)(value >> 24);
        }

        // A B-series video packet: the 16-byte packet header (the 0x4567 marker), the 12-byte frame header (channel,
        // type, sub type, data length, timestamp), the 4-byte payload length and the payload.
        private static byte[] VideoPacketBytes(int dataLength, byte[] payload)
        {
            var bytes = new byte[VideoPacket5.Size + payload.Length];
            bytes[0] = 0x67;
            bytes[1] = 0x45;
            PutInt(bytes, 4, 12 + 4 + payload.Length);
            bytes[16] = 2;
            bytes[18] = 0x0E;
            PutInt(bytes, 20, dataLength);
            PutInt(bytes, 24, 123456);
            PutInt(bytes, 28, payload.Length);
            Buffer.BlockCopy(payload, 0, bytes, 32, payload.Length);
            return bytes;
        }

        [Fact]
        public void RemainderFrameReader_HandsOnEachReadAsOneFrameAndNullAtTheEnd()
        {
            var data = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            using (var stream = new MemoryStream(data))
            {
                var reader = new RemainderFrameReader2(stream);

                Assert.Equal(data, reader.GetFrameBytes());
                Assert.Null(reader.GetFrameBytes());
            }
        }

        [Fact]
        public void BSeriesVideoPacket_ReadsHeadersAndPayload_DescriptorSubtractedOnTheNewerSeriesOnly()
        {
            var payload = new byte[] { 0, 0, 0, 1, 0x65 };
            var bytes = VideoPacketBytes(1032, payload);

            var packet = new VideoPacket5(bytes, 0, bytes.Length, BSeriesType.B10_29_Series);
            Assert.Equal(PacketHeader7.ProtocolMarker, packet.header.signature);
            Assert.Equal(2, packet.payloadHeader.channel);
            Assert.Equal(0x0E, packet.payloadHeader.frameType);
            Assert.Equal(123456, packet.payloadHeader.timestamp);
            Assert.Equal(1000, packet.payloadHeader.H264StreamSize);
            Assert.Equal(payload, packet.payload);

            Assert.Equal(1032, new VideoPacket5(bytes, 0, bytes.Length, BSeriesType.B9Series).payloadHeader.H264StreamSize);

            // A payload length running past the buffer is refused before the copy.
            PutInt(bytes, 28, payload.Length + 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => new VideoPacket5(bytes, 0, bytes.Length, BSeriesType.B10_29_Series));
        }

        [Fact]
        public void FrameDescriptor_ReadsTheAudioHeaderForTypeThirteen_TheRegionInfoForVideo()
        {
            var bytes = new byte[FrameDescriptor.Size];
            bytes[4] = 0x80;
            bytes[5] = 0x07;
            bytes[6] = 0x38;
            bytes[7] = 0x04;
            bytes[8] = 7;
            bytes[10] = 3;
            PutInt(bytes, 16, 4242);
            PutInt(bytes, 20, 8000);
            PutInt(bytes, 24, 99);
            PutInt(bytes, 28, 40);

            var audio = new FrameDescriptor(0x0D, bytes, 0, bytes.Length);
            Assert.Equal(1920, audio.width);
            Assert.Equal(1080, audio.height);
            Assert.Equal(99, audio.timestamp);
            Assert.Equal(40, audio.duration);
            var header = Assert.IsType<PacketHeader6>(audio.extraInfo);
            Assert.Equal(7, header.CodecId);
            Assert.Equal(3, header.ChannelNumber);
            Assert.Equal(4242, header.Timestamp);
            Assert.Equal(8000, header.SampleRate);

            Assert.IsType<ExtraInfo>(new FrameDescriptor(0x0E, bytes, 0, bytes.Length).extraInfo);
            Assert.Null(new FrameDescriptor(0x01, bytes, 0, bytes.Length).extraInfo);
        }
    }
}
