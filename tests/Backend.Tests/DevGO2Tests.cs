using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 30, 24), part devGO2 (session 15): the 006 drivers' other H.264 assemblers (G-O), on the built
    // SliceHeaderParser and ByteSearch, each fed a stand-in camera's RTP payloads (each behind the 4-byte start code the
    // drivers put in front): SPS, PPS, an IDR slice in two FU-A fragments (the second with the RTP marker), then a P
    // slice as a single NAL unit.
    [Collection("LogFacade.LogManager")]
    public class DevGO2Tests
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
            // As the camera server starts: the plug-in host gives the drivers their memory manager.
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
    }
}
