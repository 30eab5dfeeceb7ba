using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    // Devices 3 (issue 30), part dev5gl (session 10): the H.264 frame assemblers of files G to L brought in this round
    // (H264FrameAssembler13 of H264RtspProviderBase, H264StreamParser of the Compro driver), fed the NAL units a stand-in
    // camera sends (each behind the 4-byte start code the drivers put in front).
    [Collection("LogFacade.LogManager")]
    public class Dev5glTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0xC0, 0x1E, 0x97, 0x40, 0xA0, 0xFC, 0x80 }; // log2_max_frame_num 8
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        private static readonly byte[] Idr = { 0x65, 0x88, 0x81, 0xFF, 0xFF, 0xFC };  // slice_type 7 (I)
        private static readonly byte[] P = { 0x41, 0x9A, 0x07, 0xFF, 0xFF, 0xF0 };    // slice_type 5 (P)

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
            // As the camera server starts: the plug-in host gives the assemblers their memory manager.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "backend-tests-log"), "Cameras")));
        }

        private static long position;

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
    }
}
