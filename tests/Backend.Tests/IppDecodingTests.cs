using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class IppDecodingTests
    {
        // An MPEG-4 part 2 key frame (VOS, VO and VOL headers, then one I-VOP; 32x32, 4:2:0), made with libavcodec's
        // MPEG-4 encoder: the left half red, the right half blue; the headers are the first 30 bytes.
        private static readonly byte[] RedBlueMpeg4 = Convert.FromBase64String(
            "AAABsAEAAAG1iRMAAAEAAAABIADEjYgAzQEEBBRjAAABswAQBwAAAbYQYFGFBtgsgeEYV22AywC+xtt/G237");

        // An archived MPEG-4 key frame is decoded as the server's archive readers ask its decoding service (FrameModule's
        // FrameServiceFactory over DecoderFactory): by default the decoder pool takes the IPP MPEG-4 decoder
        // (Mpeg4IppDecoder), whose native library (the ippMpeg4Decoder stand-in over libavcodec) reads the size from the
        // VOL and puts the picture out as 32-bit BGRA.
        [Fact]
        public void Mpeg4KeyFrameIsDecodedThroughTheIppDecoder()
        {
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var service = registry.Resolve<FrameDecodingService>();

            var raw = service.CreateRawFrame(FrameTypes.Video, FrameEncodingFormats.Mpeg4I, new ReusableArray<byte>(RedBlueMpeg4));
            raw.Frame.SpecInitData = RedBlueMpeg4.Take(30).ToArray();
            raw.Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 };
            using (var decoder = service.CreateSoundDecoder())
            using (var picture = (SharedFrameView)decoder.DecodeVideoFrame(new FrameRef(raw, Guid.NewGuid())))
            {
                Assert.Equal(32, picture.Width);
                Assert.Equal(32, picture.Height);
                Assert.Equal(McPixelFormats.Format32bppArgb, picture.Format);
                var pixels = picture.Data;
                // Row 5: red (B, G, R about 0, 0, 255) on the left, blue on the right.
                Assert.InRange(pixels[(5 * 32 + 4) * 4 + 2], 230, 255);
                Assert.InRange(pixels[(5 * 32 + 4) * 4], 0, 25);
                Assert.InRange(pixels[(5 * 32 + 28) * 4], 230, 255);
                Assert.InRange(pixels[(5 * 32 + 28) * 4 + 2], 0, 25);
            }
        }
    }
}
