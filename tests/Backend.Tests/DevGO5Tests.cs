using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Part devGO5 (issue 30): the Milesight data header of 006_MideDor/src.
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
    }
}
