using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    public class Basic2Tests
    {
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
        public void Mpeg4StreamIsSplitAtStartCodesAndGivesAKeyFrameWithItsHeaders()
        {
            // Visual object sequence, visual object and VOL headers, then an I-VOP (coding type 00),
            // one block as the decoder hands it to the stream parser.
            byte[] vos = { 0, 0, 1, 0xB0, 0xF5 };
            byte[] vo = { 0, 0, 1, 0xB5, 0x09 };
            byte[] vol = { 0, 0, 1, 0x20, 0x08, 0xC8, 0x0D };
            byte[] vop = { 0, 0, 1, 0xB6, 0x10, 0x60, 0x51, 0x82 };
            byte[] block = Concat(vos, vo, vol, vop);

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
                Assert.Equal(Concat(vos, vo, vol), key.SpecInitData);
                Assert.Equal(block.Length, key.UndecodedRefData.Length);
            }
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var all = new System.Collections.Generic.List<byte>();
            foreach (var p in parts) all.AddRange(p);
            return all.ToArray();
        }
    }
}
