using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.Analysts.InformationStrings;
using Basic.Device.Analysts.TrackingMetadata;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The H.264 frame builders: the built H264FrameBuilder and H264NalParser, fed an elementary stream or RTP payloads;
    // the 006 drivers' assemblers and depacketizers (H264Assembler, H264Depacketizer and its numbered kin,
    // H264FrameAssembler5/8/13, H264FrameExtractor, H264StreamParser of the Compro driver), on the built
    // SliceHeaderParser and ByteSearch, each fed a stand-in camera's RTP payloads behind the 4-byte start code the
    // drivers put in front: SPS, PPS, an IDR slice in two FU-A fragments (the second with the RTP marker), then a P
    // slice as a single NAL unit; and FrameAssembler3, the video assembler about 45 of the 006 streams name, joined to
    // 003's VideoStreamDecoder (IFrameContext = its codec): SeiFilter, the H.264 assembler the Android and filtered
    // streams make, fed one NAL unit a call as they feed it.
    [Collection("LogFacade.LogManager")]
    public class H264FrameBuilderTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0xC0, 0x1E, 0x97, 0x40, 0xA0, 0xFC, 0x80 }; // log2_max_frame_num 8

        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        private delegate void Feed(byte[] data, int offset, int length, bool marker, Guid id, ref long position);

        private static byte[] Packet(params byte[] payload)
        {
            return new byte[] { 0, 0, 0, 1 }.Concat(payload).ToArray();
        }

        private static byte[] Bytes(RawH264Frame frame)
        {
            return frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray();
        }

        private static void StartHost()
        {
            // As the camera server starts: the plug-in host gives the drivers and assemblers their memory manager.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "backend-tests-log"), "Cameras")));
        }

        // The camera's stream through one assembler; its frames are checked: a key frame carrying SPS and PPS in front of
        // the joined IDR slice, then the P slice as it came.
        private static void AssertCameraStream(Feed feed, List<RawH264Frame> frames)
        {
            long position = 0;
            feed(Packet(Sps), 0, Sps.Length + 4, false, Guid.Empty, ref position);
            feed(Packet(Pps), 0, Pps.Length + 4, false, Guid.Empty, ref position);
            // IDR slice (slice_type 7) in two FU-A fragments (indicator 0x7C, headers start 0x85 / end 0x45).
            feed(Packet(0x7C, 0x85, 0x88, 0x81, 0xFF), 0, 9, false, Guid.Empty, ref position);
            feed(Packet(0x7C, 0x45, 0xFF, 0xFC), 0, 8, true, Guid.Empty, ref position);
            // P slice (slice_type 5).
            feed(Packet(0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0), 0, 10, true, Guid.Empty, ref position);

            Assert.Equal(2, frames.Count);
            Assert.Equal(H264_FrameTypes.I, frames[0].FrameType);
            var init = Packet(Sps).Concat(Packet(Pps)).ToArray();
            Assert.Equal(init.Concat(Packet(0x65, 0x88, 0x81, 0xFF, 0xFF, 0xFC)).ToArray(), Bytes(frames[0]));
            Assert.Equal(H264_FrameTypes.P, frames[1].FrameType);
            Assert.Equal(Packet(0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0), Bytes(frames[1]));
        }

        [Fact]
        public void H264AssemblerJoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264Assembler();
            assembler.FrameReady = frames.Add;
            AssertCameraStream(assembler._Run_Decoding, frames);
        }

        // An IDR slice whose first fragment is an FU-B (indicator 0x7D, then the two DON bytes) is read after the DON
        // and joined as with FU-A.
        [Fact]
        public void H264AssemblerReadsAnFuBStartFragmentAfterItsDon()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264Assembler();
            assembler.FrameReady = frames.Add;
            long position = 0;
            assembler._Run_Decoding(Packet(Sps), 0, Sps.Length + 4, false, Guid.Empty, ref position);
            assembler._Run_Decoding(Packet(Pps), 0, Pps.Length + 4, false, Guid.Empty, ref position);
            assembler._Run_Decoding(Packet(0x7D, 0x85, 0x00, 0x00, 0x88, 0x81, 0xFF), 0, 11, false, Guid.Empty, ref position);
            assembler._Run_Decoding(Packet(0x7C, 0x45, 0xFF, 0xFC), 0, 8, true, Guid.Empty, ref position);

            var frame = Assert.Single(frames);
            Assert.Equal(H264_FrameTypes.I, frame.FrameType);
            Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(0x65, 0x88, 0x81, 0xFF, 0xFF, 0xFC)).ToArray(), Bytes(frame));
        }

        [Fact]
        public void H264Depacketizer2JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var depacketizer = new H264Depacketizer2();
            depacketizer.FrameReady = frames.Add;
            AssertCameraStream(depacketizer.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264Depacketizer5JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var depacketizer = new H264Depacketizer5();
            depacketizer.FrameReceived = frames.Add;
            AssertCameraStream(depacketizer.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264FrameAssembler5JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler5();
            assembler.FrameReceived = frames.Add;
            AssertCameraStream(assembler.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264FrameAssembler8JoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler8();
            assembler.FrameReady = frames.Add;
            AssertCameraStream(assembler.ProcessNalUnit, frames);
        }

        [Fact]
        public void H264FrameExtractorJoinsTheCamerasFragmentsIntoAKeyFrameAndAPFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var extractor = new H264FrameExtractor();
            extractor.FrameReceived = frames.Add;
            AssertCameraStream(extractor.ParseNalUnit, frames);
        }

        [Fact]
        public void AnnexBStreamIsSplitIntoNalUnitsAndGivesAKeyFrame()
        {
            // SPS (id 0), PPS (id 0, SPS 0) and an IDR slice (first_mb 0, slice_type 7 = I), each
            // behind a four-byte start code, as a camera sends an H.264 elementary stream.
            byte[] sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            byte[] pps = { 0x68, 0xCE, 0x38, 0x80 };
            byte[] idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x00, 0x00, 0x00, 0x01, 0x65, 0x11 };
            byte[] stream = Concat(new byte[] { 9, 9 }, H264FrameBuilder.StartCode, sps, H264FrameBuilder.StartCode, pps,
                H264FrameBuilder.StartCode, idr);

            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var builder = new H264FrameBuilder(memory);
                builder.ProcessNalUnit(stream, 0, stream.Length);
                var frame = builder.GetNextFrame();

                var key = Assert.IsType<RawH264IFrame>(frame);
                // The parameter sets are kept with their start codes and lead the key frame's bytes; the slice runs
                // to the end of the block (a slice ends the search, so the second slice stays in it).
                Assert.Equal(Concat(H264FrameBuilder.StartCode, sps, H264FrameBuilder.StartCode, pps), key.SpecInitData);
                Assert.Equal(key.SpecInitData.Length + 4 + idr.Length, key.UndecodedRefData.Length);
                Assert.Null(builder.GetNextFrame());
            }
        }

        [Fact]
        public void RtpFuAFragmentsAreJoinedIntoOneSlice()
        {
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var builder = new H264FrameBuilder(memory);
                // Single-NAL RTP payloads: SPS, PPS; then an IDR slice in two FU-A packets
                // (indicator NRI 3 type 28; headers S+type 5, E+type 5).
                foreach (var payload in new[]
                {
                    new byte[] { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 },
                    new byte[] { 0x68, 0xCE, 0x38, 0x80 },
                    new byte[] { 0x7C, 0x85, 0x88, 0x84, 0x00 },
                    new byte[] { 0x7C, 0x45, 0x33, 0xFF },
                })
                {
                    builder.ProcessNalUnit(payload, 0, payload.Length);
                }

                var key = Assert.IsType<RawH264IFrame>(builder.GetNextFrame());
                var data = key.UndecodedRefData;
                var bytes = new byte[data.Length];
                System.Buffer.BlockCopy(data.Buffer, data.Offset, bytes, 0, data.Length);
                Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF }, bytes);
            }
        }

        [Fact]
        public void RtpPayloadUnpackerStartsAFreshUnitWhenTheEndFragmentOfThePreviousOneWasLost()
        {
            var unpacker = new RtpPayloadUnpacker();
            bool isEnd;
            // An IDR slice's start fragment whose end fragment never arrives, then a P slice in a start and an end fragment.
            var idrStart = new byte[] { 0x7C, 0x85, 0xAA, 0xAA };
            Assert.Empty(unpacker.UnpackFragmentationUnits(idrStart, 0, idrStart.Length, 0, out isEnd));
            var pStart = new byte[] { 0x5C, 0x81, 0xBB };
            Assert.Empty(unpacker.UnpackFragmentationUnits(pStart, 0, pStart.Length, 0, out isEnd));
            var pEnd = new byte[] { 0x5C, 0x41, 0xCC };
            var units = unpacker.UnpackFragmentationUnits(pEnd, 0, pEnd.Length, 0, out isEnd);

            Assert.True(isEnd);
            var unit = Assert.Single(units);
            var bytes = new byte[unit.Length];
            System.Buffer.BlockCopy(unit.Buffer, unit.BeginOffset, bytes, 0, unit.Length);
            Assert.Equal(new byte[] { 0x41, 0xBB, 0xCC }, bytes);
        }

        internal static byte[] Concat(params byte[][] parts)
        {
            var all = new System.Collections.Generic.List<byte>();
            foreach (var p in parts) all.AddRange(p);
            return all.ToArray();
        }

        [Fact]
        public void H264NalParserDropsMalformedNalUnitsAndKeepsAnSpsUntilAPpsNamesIt()
        {
            byte[] start = H264FrameBuilder.StartCode;
            byte[] sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            byte[] pps = { 0x68, 0xCE, 0x38, 0x80 };
            byte[] forbidden = { 0xE7, 0x42, 0x00, 0x1F };  // forbidden_zero_bit set
            byte[] idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            byte[] stream = start.Concat(sps).Concat(start).Concat(forbidden).Concat(start).Concat(pps).Concat(start).Concat(idr).ToArray();

            using (var memory = new Gardalor.BytesMemoryManager(1 << 20, 4096))
            {
                var parser = new H264NalParser(memory);
                parser.ProcessNalUnit(stream, 0, stream.Length);
                var key = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(parser.GetNextFrame());
                Assert.Equal(start.Concat(sps).Concat(start).Concat(pps).ToArray(), key.SpecInitData);
            }
        }

        [Fact]
        public void H264NalParserTakesAChangedSpsWhenTheCameraResendsTheSamePps()
        {
            byte[] start = H264FrameBuilder.StartCode;
            byte[] pps = { 0x68, 0xCE, 0x38, 0x80 };
            byte[] idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            // SPS id 0 each time: first level 3.0, then 3.1 (same length), then main profile level 4.0 (one byte longer).
            byte[][] spsList = { new byte[] { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 }, new byte[] { 0x67, 0x42, 0x00, 0x1F, 0x95, 0xA0 }, new byte[] { 0x67, 0x4D, 0x00, 0x28, 0x95, 0xA0, 0x80 } };

            using (var memory = new Gardalor.BytesMemoryManager(1 << 20, 4096))
            {
                var parser = new H264NalParser(memory);
                foreach (var sps in spsList)
                {
                    byte[] stream = start.Concat(sps).Concat(start).Concat(pps).Concat(start).Concat(idr).ToArray();
                    parser.ProcessNalUnit(stream, 0, stream.Length);
                    var key = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(parser.GetNextFrame());
                    Assert.Equal(start.Concat(sps).Concat(start).Concat(pps).ToArray(), key.SpecInitData);
                }
            }
        }

        [Fact]
        public void H264FrameOverTheBuffersTenMegabytesIsRefusedAndTheBuilderGoesOnAfterItsReset()
        {
            var slice = new byte[4 << 20];  // 4 MB of one I slice, in the frame builder's byte buffer (ByteStreamBuffer of 10 MB)
            for (int i = 0; i < slice.Length; i++)
                slice[i] = 0x55;
            slice[0] = 0x65;
            slice[1] = 0x88;
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var builder = new H264FrameBuilder(memory);
                builder.ProcessNalUnit(RtspClientTests.Sps, 0, RtspClientTests.Sps.Length);
                builder.ProcessNalUnit(RtspClientTests.Pps, 0, RtspClientTests.Pps.Length);
                builder.ProcessNalUnit(slice, 0, slice.Length);
                builder.ProcessNalUnit(slice, 0, slice.Length);
                Assert.Throws<Basic.Exceptions.DataSizeOutOfRangeException>(() => builder.ProcessNalUnit(slice, 0, slice.Length));

                // As the stream does on an error: the builder starts over and takes the next frame.
                builder.Reset();
                builder.ProcessNalUnit(RtspClientTests.LongIdr, 0, RtspClientTests.LongIdr.Length);
                var key = Assert.IsType<RawH264IFrame>(builder.GetNextFrame());
                var start = H264FrameBuilder.StartCode;
                Assert.Equal(start.Concat(RtspClientTests.Sps).Concat(start).Concat(RtspClientTests.Pps).Concat(start).Concat(RtspClientTests.LongIdr).ToArray(), RtspClientTests.Bytes(key.UndecodedRefData));
            }
        }

        [Fact]
        public void FrameSplitOverChunksComesOutWholeAtTheFrameEnd()
        {
            var sps = new byte[] { 0x67, 0x42, 0x00, 0x1E, 0x80 };
            var pps = new byte[] { 0x68, 0xC0 };
            var sei = new byte[] { 0x06, 0x05, 0x01, 0xAA, 0x80 };
            var slice1 = new byte[] { 0x65, 0x88, 0x84, 0x21, 0x10 }; // first_mb 0, slice type 7 (I)
            var slice2 = new byte[] { 0x65, 0x5C, 0x42, 0x13, 0x37 };
            var frames = new List<Gardalor.Frames.Video.RawVideoFrame>();
            using (var bytes = new BytesMemoryManager(1 << 20, 4096))
            {
                VideoStreamDecoder assembler = new SeiFilter(bytes); // FrameAssembler3 in the drivers
                VideoCodec2 context = new H264VideoCodec(false); // IFrameContext, ChunkQueue in the drivers
                assembler.FrameReceived += frames.Add;
                foreach (var unit in new[] { sps, pps, sei, slice1 })
                {
                    assembler.Submit(unit, 0, unit.Length, false, context);
                }
                Assert.Empty(frames);
                assembler.Submit(slice2, 0, slice2.Length, true, context);

                var frame = Assert.IsType<RawH264IFrame>(Assert.Single(frames));
                var startCode = new byte[] { 0, 0, 0, 1 };
                var expected = startCode.Concat(sps).Concat(startCode).Concat(pps)
                    .Concat(startCode).Concat(slice1).Concat(startCode).Concat(slice2).ToArray();
                var data = frame.UndecodedRefData;
                Assert.Equal(expected, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
            }
        }

        private static H264Depacketizer Depacketizer(List<RawH264Frame> frames)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "backend-tests-log"), "Cameras")));
            var depacketizer = new H264Depacketizer();
            depacketizer.FrameReady = frames.Add;
            depacketizer.ProcessNalUnit(Packet(Sps), 0, Sps.Length + 4, false, Guid.Empty, ref position);
            depacketizer.ProcessNalUnit(Packet(Pps), 0, Pps.Length + 4, false, Guid.Empty, ref position);
            return depacketizer;
        }

        private static long position;

        [Fact]
        public void DepacketizerJoinsACamerasFuAFragmentsIntoAKeyFrameAndASingleNalIntoAPFrame()
        {
            var frames = new List<RawH264Frame>();
            var depacketizer = Depacketizer(frames);
            // IDR slice (slice_type 7) in two FU-A fragments (indicator 0x7C, headers start 0x85 / end 0x45), the
            // second with the RTP marker; then a P slice (slice_type 5) as a single NAL unit.
            depacketizer.ProcessNalUnit(Packet(0x7C, 0x85, 0x88, 0x81, 0xFF), 0, 9, false, Guid.Empty, ref position);
            depacketizer.ProcessNalUnit(Packet(0x7C, 0x45, 0xFF, 0xFC), 0, 8, true, Guid.Empty, ref position);
            depacketizer.ProcessNalUnit(Packet(0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0), 0, 10, true, Guid.Empty, ref position);

            Assert.Equal(2, frames.Count);
            Assert.Equal(H264_FrameTypes.I, frames[0].FrameType);
            var init = Packet(Sps).Concat(Packet(Pps)).ToArray();
            Assert.Equal(init.Concat(Packet(0x65, 0x88, 0x81, 0xFF, 0xFF, 0xFC)).ToArray(), Bytes(frames[0]));
            Assert.Equal(H264_FrameTypes.P, frames[1].FrameType);
            Assert.Equal(Packet(0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0), Bytes(frames[1]));
        }

        [Fact]
        public void DepacketizerStopsOnABSlice()
        {
            var frames = new List<RawH264Frame>();
            var depacketizer = Depacketizer(frames);
            depacketizer.ProcessNalUnit(Packet(0x65, 0x88, 0x81, 0xFF, 0xFF, 0xFC), 0, 10, true, Guid.Empty, ref position);
            // slice_type 6: a B slice, which the drivers do not take.
            Assert.Throws<Exception>(() => depacketizer.ProcessNalUnit(Packet(0x01, 0x9E, 0x07, 0xFF, 0xFF, 0xF0), 0, 10, true, Guid.Empty, ref position));
            Assert.Single(frames);
        }

        private static readonly byte[] Idr = { 0x65, 0x88, 0x81, 0xFF, 0xFF, 0xFC };  // slice_type 7 (I)

        private static readonly byte[] P = { 0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0 };    // slice_type 5 (P)


        // H264FrameAssembler13: delta frames are dropped until the first key frame; the key frame goes out with the
        // camera's SPS/PPS in front, the next P slice alone.
        [Fact]
        public void FrameAssembler13PutsTheParameterSetsBeforeTheKeyFrameAndDropsDeltaFramesBeforeIt()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler13();
            assembler.FrameReady = frames.Add;
            foreach (var unit in new[] { Sps, Pps })
                assembler.AddNalUnit(Packet(unit), 0, unit.Length + 4, false, Guid.Empty, ref position);
            assembler.AddNalUnit(Packet(P), 0, P.Length + 4, true, Guid.Empty, ref position);
            Assert.Empty(frames);

            assembler.AddNalUnit(Packet(Idr), 0, Idr.Length + 4, true, Guid.Empty, ref position);
            assembler.AddNalUnit(Packet(P), 0, P.Length + 4, true, Guid.Empty, ref position);

            Assert.Equal(2, frames.Count);
            Assert.Equal(H264_FrameTypes.I, frames[0].FrameType);
            Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).ToArray(), Bytes(frames[0]));
            Assert.Equal(H264_FrameTypes.P, frames[1].FrameType);
            Assert.Equal(Packet(P), Bytes(frames[1]));
        }

        // H264StreamParser: an IDR slice in two FU-A fragments is joined into one key frame (its NAL header rebuilt
        // from the FU indicator and header); a B slice, which the cameras of its driver never send, stops the stream.
        [Fact]
        public void StreamParserJoinsFuAFragmentsIntoAKeyFrameAndStopsOnABSlice()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var parser = new H264StreamParser();
            parser.FrameHandler = frames.Add;
            foreach (var unit in new[] { Sps, Pps })
                parser.ProcessNalUnit(Packet(unit), 0, unit.Length + 4, false, Guid.Empty, ref position);
            parser.ProcessNalUnit(Packet(0x7C, 0x85, 0x88, 0x81, 0xFF), 0, 9, false, Guid.Empty, ref position);
            parser.ProcessNalUnit(Packet(0x7C, 0x45, 0xFF, 0xFC), 0, 8, true, Guid.Empty, ref position);

            Assert.Single(frames);
            Assert.Equal(H264_FrameTypes.I, frames[0].FrameType);
            Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).ToArray(), Bytes(frames[0]));
            Assert.Throws<Exception>(() => parser.ProcessNalUnit(Packet(0x01, 0x9E, 0x07, 0xFF, 0xFF, 0xF0), 0, 10, true, Guid.Empty, ref position));
            Assert.Single(frames);
        }

        // H264FrameAssembler5: a camera that sends its SPS and PPS only inside a marked STAP-A, together with the IDR
        // slice, gives one key frame from that packet.
        [Fact]
        public void FrameAssembler5TakesTheParameterSetsFromAnAggregationPacket()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler5();
            assembler.FrameReceived = frames.Add;
            var stapA = new byte[] { 0x18, 0, (byte)Sps.Length }.Concat(Sps).Concat(new byte[] { 0, (byte)Pps.Length }).Concat(Pps)
                .Concat(new byte[] { 0, (byte)Idr.Length }).Concat(Idr).ToArray();
            assembler.ProcessNalUnit(Packet(stapA), 0, stapA.Length + 4, true, Guid.Empty, ref position);

            var frame = Assert.Single(frames);
            Assert.Equal(H264_FrameTypes.I, frame.FrameType);
            Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).ToArray(), Bytes(frame));
        }

        // H264FrameExtractor: an IDR slice whose first fragment comes as FU-B (indicator 0x7D, header 0x85, then the
        // two-byte DON) and whose end comes as FU-A is joined into one key frame without the DON bytes.
        [Fact]
        public void FrameExtractorJoinsAnFuBStartFragmentIntoAKeyFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var extractor = new H264FrameExtractor();
            extractor.FrameReceived = frames.Add;
            foreach (var unit in new[] { Sps, Pps })
                extractor.ParseNalUnit(Packet(unit), 0, unit.Length + 4, false, Guid.Empty, ref position);
            extractor.ParseNalUnit(Packet(0x7D, 0x85, 0x00, 0x01, 0x88, 0x81, 0xFF), 0, 11, false, Guid.Empty, ref position);
            extractor.ParseNalUnit(Packet(0x7C, 0x45, 0xFF, 0xFC), 0, 8, true, Guid.Empty, ref position);

            var frame = Assert.Single(frames);
            Assert.Equal(H264_FrameTypes.I, frame.FrameType);
            Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).ToArray(), Bytes(frame));
        }

        // H264StreamParser: a marked STAP-A holding both slices of one IDR picture gives one key frame with both.
        [Fact]
        public void StreamParserKeepsTheSlicesOfAMarkedAggregationPacketInOneFrame()
        {
            StartHost();
            var frames = new List<RawH264Frame>();
            var parser = new H264StreamParser();
            parser.FrameHandler = frames.Add;
            foreach (var unit in new[] { Sps, Pps })
                parser.ProcessNalUnit(Packet(unit), 0, unit.Length + 4, false, Guid.Empty, ref position);
            var secondSlice = new byte[] { 0x65, 0x42, 0x20, 0x7F, 0xFF };  // first_mb_in_slice 1, slice_type 7 (I)
            var stapA = new byte[] { 0x18, 0, (byte)Idr.Length }.Concat(Idr).Concat(new byte[] { 0, (byte)secondSlice.Length })
                .Concat(secondSlice).ToArray();
            parser.ProcessNalUnit(Packet(stapA), 0, stapA.Length + 4, true, Guid.Empty, ref position);

            var frame = Assert.Single(frames);
            Assert.Equal(H264_FrameTypes.I, frame.FrameType);
            Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).Concat(Packet(secondSlice)).ToArray(), Bytes(frame));
        }

        // A camera in interleaved mode starts a fragmented IDR slice with an FU-B packet (indicator 0x7D, header start
        // 0x85, then the two-byte decoding order number 00 01) and ends it with an FU-A packet: the key frame holds the
        // rebuilt slice without the decoding order number.
        [Fact]
        public void FuBStartFragmentIsJoinedWithoutItsDecodingOrderNumber()
        {
            StartHost();
            var depacketizerFrames = new List<RawH264Frame>();
            var depacketizer = new H264Depacketizer();
            depacketizer.FrameReady = depacketizerFrames.Add;
            var depacketizer5Frames = new List<RawH264Frame>();
            var depacketizer5 = new H264Depacketizer5();
            depacketizer5.FrameReceived = depacketizer5Frames.Add;
            var assemblerFrames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler13();
            assembler.FrameReady = assemblerFrames.Add;
            foreach (var (feed, frames) in new[] { ((Feed)depacketizer.ProcessNalUnit, depacketizerFrames), (depacketizer5.ProcessNalUnit, depacketizer5Frames), (assembler.AddNalUnit, assemblerFrames) })
            {
                feed(Packet(Sps), 0, Sps.Length + 4, false, Guid.Empty, ref position);
                feed(Packet(Pps), 0, Pps.Length + 4, false, Guid.Empty, ref position);
                feed(Packet(0x7D, 0x85, 0x00, 0x01, 0x88, 0x81, 0xFF), 0, 11, false, Guid.Empty, ref position);
                feed(Packet(0x7C, 0x45, 0xFF, 0xFC), 0, 8, true, Guid.Empty, ref position);

                var frame = Assert.Single(frames);
                Assert.Equal(H264_FrameTypes.I, frame.FrameType);
                Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).ToArray(), Bytes(frame));
            }
        }

        // A STAP-A packet with the RTP marker carrying the two slices of one key frame (the second from macroblock 1):
        // one frame holds both.
        [Fact]
        public void StapAWithTwoSlicesOfOnePictureGivesOneFrame()
        {
            StartHost();
            byte[] secondSlice = { 0x65, 0x42, 0x3F, 0xFF };  // first_mb 1, slice_type 7 (I)
            var depacketizerFrames = new List<RawH264Frame>();
            var depacketizer = new H264Depacketizer();
            depacketizer.FrameReady = depacketizerFrames.Add;
            var depacketizer2Frames = new List<RawH264Frame>();
            var depacketizer2 = new H264Depacketizer2();
            depacketizer2.FrameReady = depacketizer2Frames.Add;
            var assemblerFrames = new List<RawH264Frame>();
            var assembler = new H264FrameAssembler13();
            assembler.FrameReady = assemblerFrames.Add;
            foreach (var (feed, frames) in new[] { ((Feed)depacketizer.ProcessNalUnit, depacketizerFrames), (depacketizer2.ProcessNalUnit, depacketizer2Frames), (assembler.AddNalUnit, assemblerFrames) })
            {
                feed(Packet(Sps), 0, Sps.Length + 4, false, Guid.Empty, ref position);
                feed(Packet(Pps), 0, Pps.Length + 4, false, Guid.Empty, ref position);
                var stap = new byte[] { 0x78, 0, (byte)Idr.Length }.Concat(Idr).Concat(new byte[] { 0, (byte)secondSlice.Length }).Concat(secondSlice).ToArray();
                feed(Packet(stap), 0, stap.Length + 4, true, Guid.Empty, ref position);

                var frame = Assert.Single(frames);
                Assert.Equal(H264_FrameTypes.I, frame.FrameType);
                Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).Concat(Packet(secondSlice)).ToArray(), Bytes(frame));
            }
        }

        // The stream restarts (Reset) while a key frame's first fragment is pending: the first frame after the restart
        // holds only its own slice.
        [Fact]
        public void DepacketizerResetDropsTheFragmentOfTheUnfinishedFrame()
        {
            var frames = new List<RawH264Frame>();
            var depacketizer = Depacketizer(frames);
            depacketizer.ProcessNalUnit(Packet(0x7C, 0x85, 0x88, 0x81, 0xFF), 0, 9, false, Guid.Empty, ref position);
            depacketizer.Reset();
            depacketizer.ProcessNalUnit(Packet(Sps), 0, Sps.Length + 4, false, Guid.Empty, ref position);
            depacketizer.ProcessNalUnit(Packet(Pps), 0, Pps.Length + 4, false, Guid.Empty, ref position);
            depacketizer.ProcessNalUnit(Packet(Idr), 0, Idr.Length + 4, true, Guid.Empty, ref position);

            var frame = Assert.Single(frames);
            Assert.Equal(Packet(Sps).Concat(Packet(Pps)).Concat(Packet(Idr)).ToArray(), Bytes(frame));
        }

        [Fact]
        public void FragmentedUnitWhoseEndWasLostIsNotPutInFrontOfTheNextUnit()
        {
            var splitter = new NalChunkSplitter();

            // FU-A fragments of IDR slices: a start whose end never comes, then the next unit's start and end.
            splitter.SplitFragmentedNalUnit(new byte[] { 0x7C, 0x85, 0xAA, 0xAA }, 0, 4, 0);
            splitter.SplitFragmentedNalUnit(new byte[] { 0x7C, 0x85, 0xBB }, 0, 3, 0);
            var unit = splitter.SplitFragmentedNalUnit(new byte[] { 0x7C, 0x45, 0xCC }, 0, 3, 0).Single();

            Assert.Equal(new byte[] { 0x65, 0xBB, 0xCC }, unit.Buffer.Skip(unit.BeginOffset).Take(unit.Length).ToArray());
        }
    }
}
