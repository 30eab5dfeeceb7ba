using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 29-31), part dev4h264 (session 9): the H.264 RTP depacketizer of the 006 drivers, on the H.264
    // SliceHeaderParser, fed a stand-in camera's RTP payloads (each behind the 4-byte start code the drivers put in front).
    [Collection("LogFacade.LogManager")]
    public class Dev4h264Tests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0xC0, 0x1E, 0x97, 0x40, 0xA0, 0xFC, 0x80 }; // log2_max_frame_num 8
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        private static byte[] Packet(params byte[] payload)
        {
            return new byte[] { 0, 0, 0, 1 }.Concat(payload).ToArray();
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

        private static byte[] Bytes(RawH264Frame frame)
        {
            return frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray();
        }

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
    }
}
