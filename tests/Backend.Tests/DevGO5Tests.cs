using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Part devGO5 (issue 30): the Milesight data header and the TCP-interleaved reader of 006_MideDor/src.
    /// </summary>
    public class DevGO5Tests
    {
        private static byte[] MilesightPacket(int codecType, uint timestamp, byte[] payload)
        {
            var header = new byte[88];
            new byte[] { 0x33, 0x22, 0x11, 0x00 }.CopyTo(header, 0);
            BigEndianReader.Instance().GetLengthBytes(payload.Length).CopyTo(header, 52);
            BigEndianReader.Instance().GetLengthBytes(codecType).CopyTo(header, 56);
            BigEndianReader.Instance().GetLengthBytes((int)timestamp).CopyTo(header, 80);
            return header.Concat(payload).ToArray();
        }

        [Fact]
        public void MilesightDataHeaderGivesEachPacketsCodecAndTimeThroughTheCustomHeaderParser()
        {
            // Junk, then H.264, H.264, MJPEG and H.265 packets, read as the archive playback reads them.
            var bytes = new byte[] { 9, 9, 9 }
                .Concat(MilesightPacket(0, 1000, new byte[] { 0, 0, 0, 1, 0x65 }))
                .Concat(MilesightPacket(0, 1040, new byte[] { 0, 0, 1 }))
                .Concat(MilesightPacket(1, 1080, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }))
                .Concat(MilesightPacket(3, 1120, new byte[] { 0, 0, 0, 1, 0x26, 0x01 }))
                .ToArray();
            var parser = new ParserFactoryImpl().CreateParser<SingleParser>(new CustomStreamParser(new MemoryStream(bytes)));
            var codecs = new List<VideoCodec2>();
            var times = new List<uint>();
            var payloads = new List<byte[]>();
            parser.PacketHandler = (header, data) =>
            {
                var milesight = (MilesightDataHeader)header;
                codecs.Add(milesight.Codec);
                times.Add(milesight.Timestamp);
                var copy = new byte[data.Length];
                Buffer.BlockCopy(data.Buffer, data.BeginOffset, copy, 0, data.Length);
                payloads.Add(copy);
            };

            Assert.Throws<EndOfStreamException>(() => parser.ProcessPackets<MilesightDataHeader>(CancellationToken.None));

            Assert.Equal(new uint[] { 1000, 1040, 1080, 1120 }, times);
            Assert.Equal(new byte[] { 0, 0, 1 }, payloads[1]);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x26, 0x01 }, payloads[3]);
            var h264 = Assert.IsType<H264VideoCodec>(codecs[0]);
            Assert.False(h264.UseNalUnitValidation);
            Assert.Same(codecs[0], codecs[1]);
            Assert.IsType<JpegVideoCodec>(codecs[2]);
            Assert.IsType<HevcVideoCodec>(codecs[3]);
        }

        [Fact]
        public void MilesightDataOfAnUnknownCodecStopsTheParsing()
        {
            var bytes = MilesightPacket(2, 1000, new byte[] { 1, 2, 3 });
            var parser = new ParserFactoryImpl().CreateParser<SingleParser>(new CustomStreamParser(new MemoryStream(bytes)));
            int packets = 0;
            parser.PacketHandler = (header, data) => packets++;

            var error = Assert.Throws<Basic.Parsing.TransportLevel.Custom.CustomParserException>(
                () => parser.ProcessPackets<MilesightDataHeader>(CancellationToken.None));

            Assert.IsType<NotSupportedException>(error.InnerException);
            Assert.Equal(0, packets);
        }

        // A TCP-interleaved packet as InterleavedReader reads it: '$', the channel, four bytes, the 16-bit length, the RTP packet.
        private static byte[] Interleaved(byte channel, byte payloadType, ushort seq, uint timestamp, bool marker, params byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, channel, 0, 0, 0, 0, (byte)(length >> 8), (byte)length,
                0x80, (byte)((marker ? 0x80 : 0) | payloadType), (byte)(seq >> 8), (byte)seq,
                (byte)(timestamp >> 24), (byte)(timestamp >> 16), (byte)(timestamp >> 8), (byte)timestamp, 1, 2, 3, 4 }.Concat(payload).ToArray();
        }

        [Fact]
        public void InterleavedReaderHandsEachChannelItsPayloadsAndANullForAMissingPacket()
        {
            // The video port (channel 0, payload type 96) with the start code its caller puts before each payload;
            // packet 2 is missing; a packet of channel 5, which no port reads, is passed over.
            var got = new List<Tuple<byte[], bool>>();
            var ports = new List<SendRequest> { new SendRequest(0, 1, 96, new byte[] { 0, 0, 0, 1 }, false, (data, mark) => got.Add(Tuple.Create(data, mark))) };
            var bytes = Interleaved(0, 96, 1, 1000, false, 0x65, 1)
                .Concat(Interleaved(5, 96, 7, 1000, false, 9, 9))
                .Concat(Interleaved(0, 96, 3, 1000, false, 0x65, 3))
                .Concat(Interleaved(0, 96, 4, 1000, true, 0x65, 4))
                .ToArray();

            // The stream's end is an error to the reader ("socket read error 3").
            Assert.Throws<Exception>(() => new InterleavedReader(new MemoryStream(bytes), ports, new SdpTrackParser3()).ReadTimer(CancellationToken.None));

            Assert.Equal(3, got.Count);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 1 }, got[0].Item1);
            Assert.False(got[0].Item2);
            Assert.Null(got[1].Item1);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 4 }, got[2].Item1);
            Assert.True(got[2].Item2);
            Assert.Equal((ushort)4, ports[0].SequenceNumber);
        }

        [Fact]
        public void InterleavedReaderSendsTheMetadataPortAnIdleByteAfterTenVideoFramesWithoutIt()
        {
            var video = new List<byte[]>();
            var metadata = new List<byte[]>();
            var ports = new List<SendRequest>
            {
                new SendRequest(0, 1, 96, null, false, (data, mark) => video.Add(data)),
                new SendRequest(2, 3, 100, null, false, (data, mark) => metadata.Add(data)),
            };
            var bytes = new List<byte>(Interleaved(2, 100, 1, 500, true, 7, 7));
            for (ushort seq = 1; seq <= 10; seq++)
                bytes.AddRange(Interleaved(0, 96, seq, 1000u * seq, true, 0x65, (byte)seq));

            Assert.Throws<Exception>(() => new InterleavedReader(new MemoryStream(bytes.ToArray()), ports, new SdpTrackParser3()).ReadTimer(CancellationToken.None));

            Assert.Equal(10, video.Count);
            Assert.Equal(2, metadata.Count);
            Assert.Equal(new byte[] { 7, 7 }, metadata[0]);
            Assert.Equal(new byte[] { 0 }, metadata[1]);
        }
    }
}
