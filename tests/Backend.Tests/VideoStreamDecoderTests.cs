using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The video stream decoders and parsers that make frames of a camera's stream: VideoStreamDecoder on H.265 RTP
    // payloads (a fragmented key slice) and RFC 2435 JPEG fragments, and the MPEG-4 stream parsers and reader that split
    // the stream at its start codes and give the key frame its headers, each on bytes laid out as a camera sends them.
    [Collection("LogFacade.LogManager")]
    public class VideoStreamDecoderTests
    {
        // Bits of an H.265 NAL unit: the header, then the fields; the stop bit, byte alignment and emulation
        // prevention (00 00 03) are added as an encoder does.
        private static byte[] Nal(int type, string bits)
        {
            bits = bits.Replace(" ", "") + "1";
            bits = bits.PadRight((bits.Length + 7) / 8 * 8, '0');
            var rbsp = Enumerable.Range(0, bits.Length / 8).Select(i => Convert.ToByte(bits.Substring(i * 8, 8), 2));
            var nal = new List<byte> { (byte)(type << 1), 1 };
            foreach (var b in rbsp)
            {
                if (nal.Count >= 4 && nal[nal.Count - 1] == 0 && nal[nal.Count - 2] == 0 && b <= 3)
                {
                    nal.Add(3);
                }
                nal.Add(b);
            }
            return nal.ToArray();
        }

        private static string Ue(int value)
        {
            string code = Convert.ToString(value + 1, 2);
            return new string('0', code.Length - 1) + code;
        }

        [Fact]
        public void HevcStreamWithAFragmentedKeySliceGivesAKeyFrameWithItsParameterSetsThenAPredictedFrame()
        {
            // profile, tier and level of one layer (Main profile, level 3.1)
            string ptl = "00 0 00001 " + "0110".PadRight(32, '0') + " 1001 " + new string('0', 44) + " 01011101";
            byte[] vps = Nal(32, "0000 11 000000 000 1 " + new string('1', 16) + ptl + "1" + Ue(1) + Ue(0) + Ue(0));
            byte[] sps = Nal(33, "0000 000 1" + ptl + Ue(0) + Ue(1) + Ue(64) + Ue(64) + "0" + Ue(0) + Ue(0) + Ue(4)
                + "1" + Ue(1) + Ue(0) + Ue(0) + Ue(0) + Ue(3) + "10110101");
            byte[] pps = Nal(34, Ue(0) + Ue(0) + "0 0 000" + "1100");
            byte[] idr = Nal(19, "1 0" + Ue(0) + Ue(2) + "1010101111001101");   // IDR_W_RADL, slice_type I
            byte[] p = Nal(1, "1" + Ue(0) + Ue(1) + "0110011100011111");           // TRAIL_R, slice_type P
            byte[] startCode = { 0, 0, 0, 1 };

            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var decoder = new VideoStreamDecoder(memory);
                decoder.FrameReceived = frames.Add;
                var codec = new HevcVideoCodec();
                foreach (var nal in new[] { vps, sps, pps })
                {
                    decoder.Submit(nal, false, codec);
                }
                // The key slice comes as an RTP fragmentation unit in two packets (RFC 7798: payload header type 49,
                // FU header S/E and the slice's type), as a camera sends a large slice.
                int half = (idr.Length - 2) / 2;
                decoder.Submit(new byte[] { 49 << 1, 1, 0x80 | 19 }.Concat(idr.Skip(2).Take(half)).ToArray(), false, codec);
                decoder.Submit(new byte[] { 49 << 1, 1, 0x40 | 19 }.Concat(idr.Skip(2 + half)).ToArray(), true, codec);
                // The first picture is held until the next one begins.
                Assert.Empty(frames);
                decoder.Submit(p, true, codec);

                Assert.Equal(2, frames.Count);
                var key = Assert.IsType<RawHevcIFrame>(frames[0]);
                byte[] parameterSets = startCode.Concat(vps).Concat(startCode).Concat(sps).Concat(startCode).Concat(pps).ToArray();
                Assert.Equal(parameterSets, key.SpecInitData);
                Assert.Equal(parameterSets.Concat(startCode).Concat(idr).ToArray(), HttpStreamProviderTests.Bytes(key.UndecodedRefData));
                var predicted = Assert.IsType<RawHevcPFrame>(frames[1]);
                Assert.Equal(startCode.Concat(p).ToArray(), HttpStreamProviderTests.Bytes(predicted.UndecodedRefData));
            }
        }

        [Fact]
        public void HevcParameterSetsOfTheCodecGoBeforeTheKeyFrameInTheOrderVpsSpsPps()
        {
            // The stream of the test above, with its parameter sets given by the codec (as an SDP's sprop-vps,
            // sprop-sps and sprop-pps give them) instead of in the stream.
            string ptl = "00 0 00001 " + "0110".PadRight(32, '0') + " 1001 " + new string('0', 44) + " 01011101";
            byte[] vps = Nal(32, "0000 11 000000 000 1 " + new string('1', 16) + ptl + "1" + Ue(1) + Ue(0) + Ue(0));
            byte[] sps = Nal(33, "0000 000 1" + ptl + Ue(0) + Ue(1) + Ue(64) + Ue(64) + "0" + Ue(0) + Ue(0) + Ue(4)
                + "1" + Ue(1) + Ue(0) + Ue(0) + Ue(0) + Ue(3) + "10110101");
            byte[] pps = Nal(34, Ue(0) + Ue(0) + "0 0 000" + "1100");
            byte[] idr = Nal(19, "1 0" + Ue(0) + Ue(2) + "1010101111001101");
            byte[] p = Nal(1, "1" + Ue(0) + Ue(1) + "0110011100011111");
            byte[] startCode = { 0, 0, 0, 1 };

            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var decoder = new VideoStreamDecoder(memory);
                decoder.FrameReceived = frames.Add;
                var codec = new HevcVideoCodec(new HevcParameterSets(vps, sps, pps));
                decoder.Submit(idr, true, codec);
                decoder.Submit(p, true, codec);

                var key = Assert.IsType<RawHevcIFrame>(frames[0]);
                byte[] parameterSets = startCode.Concat(vps).Concat(startCode).Concat(sps).Concat(startCode).Concat(pps).ToArray();
                Assert.Equal(parameterSets.Concat(startCode).Concat(idr).ToArray(), HttpStreamProviderTests.Bytes(key.UndecodedRefData));
            }
        }

        [Fact]
        public void HevcSlicesFindTheirPictureParameterSetByItsOwnIdWhenTwoShareOneSequenceParameterSet()
        {
            string ptl = "00 0 00001 " + "0110".PadRight(32, '0') + " 1001 " + new string('0', 44) + " 01011101";
            byte[] vps = Nal(32, "0000 11 000000 000 1 " + new string('1', 16) + ptl + "1" + Ue(1) + Ue(0) + Ue(0));
            byte[] sps = Nal(33, "0000 000 1" + ptl + Ue(0) + Ue(1) + Ue(64) + Ue(64) + "0" + Ue(0) + Ue(0) + Ue(4)
                + "1" + Ue(1) + Ue(0) + Ue(0) + Ue(0) + Ue(3) + "10110101");
            byte[] pps0 = Nal(34, Ue(0) + Ue(0) + "0 0 000" + "1100");
            byte[] pps1 = Nal(34, Ue(1) + Ue(0) + "0 0 010" + "1100");            // two extra slice header bits
            byte[] idr = Nal(19, "1 0" + Ue(0) + Ue(2) + "1010101111001101");   // IDR_W_RADL on PPS 0, slice_type I
            byte[] p = Nal(1, "1" + Ue(0) + Ue(1) + "0110011100011111");           // TRAIL_R on PPS 0, slice_type P
            byte[] startCode = { 0, 0, 0, 1 };

            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var decoder = new VideoStreamDecoder(memory);
                decoder.FrameReceived = frames.Add;
                var codec = new HevcVideoCodec();
                foreach (var nal in new[] { vps, sps, pps0, pps1, idr, p })
                {
                    decoder.Submit(nal, true, codec);
                }

                Assert.Equal(2, frames.Count);
                var key = Assert.IsType<RawHevcIFrame>(frames[0]);
                Assert.Equal(new[] { vps, sps, pps0, pps1 }.SelectMany(x => startCode.Concat(x)).ToArray(), key.SpecInitData);
                Assert.IsType<RawHevcPFrame>(frames[1]);
            }
        }

        [Fact]
        public void HevcStreamWithTwoTemporalSubLayersReadsTheSubLayerProfileAndGivesItsFrames()
        {
            string ptl = "00 0 00001 " + "0110".PadRight(32, '0') + " 1001 " + new string('0', 44) + " 01011101";
            // general profile, tier and level, then sub-layer 1's profile present and its level not, the pads of the
            // other seven slots, and sub-layer 1's profile
            string ptl2 = ptl + " 1 0 " + new string('0', 14) + " 00 0 00001 " + "0110".PadRight(32, '0') + " 1001 " + new string('0', 44);
            string ordering = Ue(1) + Ue(0) + Ue(0);
            byte[] vps = Nal(32, "0000 11 000000 001 0 " + new string('1', 16) + ptl2 + "1" + ordering + ordering);
            byte[] sps = Nal(33, "0000 001 0" + ptl2 + Ue(0) + Ue(1) + Ue(64) + Ue(64) + "0" + Ue(0) + Ue(0) + Ue(4)
                + "1" + ordering + ordering + Ue(0) + Ue(3) + "10110101");
            byte[] pps = Nal(34, Ue(0) + Ue(0) + "0 0 000" + "1100");
            byte[] idr = Nal(19, "1 0" + Ue(0) + Ue(2) + "1010101111001101");
            byte[] p = Nal(1, "1" + Ue(0) + Ue(1) + "0110011100011111");

            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var decoder = new VideoStreamDecoder(memory);
                decoder.FrameReceived = frames.Add;
                var codec = new HevcVideoCodec();
                foreach (var nal in new[] { vps, sps, pps, idr, p })
                {
                    decoder.Submit(nal, true, codec);
                }

                Assert.Equal(2, frames.Count);
                Assert.IsType<RawHevcIFrame>(frames[0]);
                Assert.IsType<RawHevcPFrame>(frames[1]);
            }
        }

        [Fact]
        public void RtpJpegFragmentsBecomeOneJpegWithTheHeadersTheyLeaveOut()
        {
            // RFC 2435 payloads: type 1 (4:2:0), Q 50, 32x16 pixels; the picture in two fragments, then the
            // next picture's first fragment.
            byte[] Payload(int fragmentOffset, params byte[] scan) =>
                new byte[] { 0, (byte)(fragmentOffset >> 16), (byte)(fragmentOffset >> 8), (byte)fragmentOffset, 1, 50, 4, 2 }
                    .Concat(scan).ToArray();

            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var decoder = new VideoStreamDecoder(memory);
                decoder.FrameReceived = frames.Add;
                var codec = new JpegVideoCodec();
                decoder.Submit(Payload(0, 0x11, 0x22, 0x33), false, codec);
                decoder.Submit(Payload(3, 0x44, 0x55), true, codec);
                Assert.Empty(frames);
                decoder.Submit(Payload(0, 0x66), true, codec);

                var jpeg = HttpStreamProviderTests.Bytes(Assert.IsType<RawMJPEGFrame>(Assert.Single(frames)).UndecodedRefData);
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0, 67, 0 }, jpeg.Take(7).ToArray());
                // Q 50 keeps the standard luminance table: 16 11 12 14 in zigzag order
                Assert.Equal(new byte[] { 16, 11, 12, 14 }, jpeg.Skip(7).Take(4).ToArray());
                int sof = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0);
                // height 16, width 32, three components, luminance sampled 2x2
                Assert.Equal(new byte[] { 0, 17, 8, 0, 16, 0, 32, 3, 0, 0x22 }, jpeg.Skip(sof + 2).Take(10).ToArray());
                Assert.Equal(new byte[] { 0xFF, 0xDA }, jpeg.Skip(jpeg.Length - 21).Take(2).ToArray());
                Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0xFF, 0xD9 }, jpeg.Skip(jpeg.Length - 7).ToArray());
            }
        }

        [Fact]
        public void Mpeg4StreamIsSplitAtStartCodesAndGivesAKeyFrameWithItsHeaders()
        {
            // Visual object sequence, visual object and VOL headers, then an I-VOP (coding type 00),
            // one block as the decoder hands it to the stream parser.
            byte[] vos = { 0, 0, 1, 0xB0, 0xF5 };
            byte[] vo = { 0, 0, 1, 0xB5, 0x09 };
            byte[] vol = { 0, 0, 1, 0x20, 0x08, 0xC8, 0x0D };
            byte[] vop = { 0, 0, 1, 0xB6, 0x10, 0x60, 0x51, 0x82 };
            byte[] block = H264FrameBuilderTests.Concat(vos, vo, vol, vop);

            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var frameParser = new Mpeg4FrameParser(memory);
                var frames = new System.Collections.Generic.List<RawMPEG4Frame>();
                new Mpeg4StreamParser().SafeCall((b, o, c) =>
                {
                    var f = frameParser.Parse(b, o, c);
                    if (f != null) frames.Add(f);
                }, block, 0, block.Length);

                var key = Assert.IsType<RawMPEG4IFrame>(Assert.Single(frames));
                Assert.Equal(H264FrameBuilderTests.Concat(vos, vo, vol), key.SpecInitData);
                Assert.Equal(block.Length, key.UndecodedRefData.Length);
            }
        }

        private static byte[] Unit(byte startCode, params byte[] body)
        {
            return new byte[] { 0, 0, 1, startCode }.Concat(body).ToArray();
        }

        [Fact]
        public void Mpeg4StreamParserDropsPFramesBeforeTheFirstKeyFrameAndGivesTheKeyFrameItsHeaders()
        {
            // The parser takes its memory manager from the factory BasicPlugin hands to PluginHostHolder.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "video-stream-decoder-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var parser = new Mpeg4StreamParser2();
            var frames = new List<RawMPEG4Frame>();
            parser.FrameReceived = frames.Add;
            long timestamp = 0;
            Action<byte[]> push = unit => parser.PushData(unit, 0, unit.Length, Guid.Empty, ref timestamp);

            byte[] sequence = Unit(0xB0, 0x01), visualObject = Unit(0xB5, 0x09), layer = Unit(0x20, 0x08, 0x84);
            push(Unit(0xB6, 0x40, 0x11)); // a P-VOP before any header: nothing to decode it from
            push(sequence);
            push(visualObject);
            push(layer);
            push(Unit(0xB6, 0x40, 0x22)); // a P-VOP before the first I-VOP is dropped
            byte[] iVop = Unit(0xB6, 0x00, 0x33);
            push(iVop);
            byte[] pVop = Unit(0xB6, 0x40, 0x44);
            push(pVop);

            Assert.Equal(2, frames.Count);
            byte[] headers = sequence.Concat(visualObject).Concat(layer).ToArray();
            var key = Assert.IsType<RawMPEG4IFrame>(frames[0]);
            Assert.Equal(headers, key.SpecInitData);
            Assert.Equal(headers.Concat(iVop).ToArray(), Bytes(key.UndecodedRefData));
            Assert.Equal(pVop, Bytes(Assert.IsType<RawMPEG4PFrame>(frames[1]).UndecodedRefData));
        }

        [Fact]
        public void Mpeg4StreamParserDoesNotCarryARefusedBFrameIntoTheNextPFrame()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "video-stream-decoder-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var parser = new Mpeg4StreamParser2();
            var frames = new List<RawMPEG4Frame>();
            parser.FrameReceived = frames.Add;
            long timestamp = 0;
            Action<byte[]> push = unit => parser.PushData(unit, 0, unit.Length, Guid.Empty, ref timestamp);

            push(Unit(0xB0, 0x01));
            push(Unit(0xB5, 0x09));
            push(Unit(0x20, 0x08, 0x84));
            push(Unit(0xB6, 0x00, 0x33)); // I-VOP
            Assert.ThrowsAny<Exception>(() => push(Unit(0xB6, 0x80, 0x55))); // a B-VOP is refused
            byte[] pVop = Unit(0xB6, 0x40, 0x44);
            push(pVop);

            Assert.Equal(2, frames.Count);
            Assert.Equal(pVop, Bytes(Assert.IsType<RawMPEG4PFrame>(frames[1]).UndecodedRefData));
        }

        private static byte[] Bytes(IReferencedBytes bytes)
        {
            var result = new byte[bytes.Length];
            Buffer.BlockCopy(bytes.Buffer, bytes.Offset, result, 0, bytes.Length);
            return result;
        }

        // Mpeg4StreamReader (VideoClasses.cs, the reader of 006's Mpeg4StreamProvider2): a P-VOP before the first key frame
        // is dropped; the I-VOP comes out with the VOS, VO and VOL headers in front of it, and the next P-VOP after it.
        [Fact]
        public void Mpeg4StreamReaderDropsPFramesBeforeTheKeyFrameAndPutsTheHeadersInFrontOfIt()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "video-stream-decoder-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var reader = new Mpeg4StreamReader();
            var frames = new List<Gardalor.Frames.Video.RawMPEG4Frame>();
            reader.FrameReceived = frames.Add;
            long timestamp = 0;
            byte[][] chunks =
            {
                new byte[] { 0, 0, 1, 0xB0, 1 }, new byte[] { 0, 0, 1, 0xB5, 9 }, new byte[] { 0, 0, 1, 0x20, 0, 0x86 },
                new byte[] { 0, 0, 1, 0xB6, 0x40, 7 }, new byte[] { 0, 0, 1, 0xB6, 0x10, 8 }, new byte[] { 0, 0, 1, 0xB6, 0x50, 9 }
            };
            foreach (var chunk in chunks)
                reader.ProcessInput(chunk, 0, chunk.Length, Guid.Empty, ref timestamp);
            Assert.Equal(2, frames.Count);
            var key = Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0]);
            Assert.Equal(chunks.Take(3).Concat(new[] { chunks[4] }).SelectMany(c => c).ToArray(), new ArraySegment<byte>(key.UndecodedRefData.Buffer, key.UndecodedRefData.Offset, key.UndecodedRefData.Length).ToArray());
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4PFrame>(frames[1]);
        }
    }
}
