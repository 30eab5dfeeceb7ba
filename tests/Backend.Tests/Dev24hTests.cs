using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24h (session 17): FrameAssembler3, the video assembler ~45 out 006 streams name, joined
    // to 003's VideoStreamDecoder (IFrameContext = its codec); SeiFilter, the H.264 assembler the Android and filtered
    // streams make, fed one NAL unit a call as they feed it.
    public class Dev24hTests
    {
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
    }
}
