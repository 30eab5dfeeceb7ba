using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's decoding service (FrameModule's FrameServiceFactory over DecoderFactory) decoding an archived H.264
    // key frame with FFmpeg.
    public class DecoderFactoryTests
    {
        // An H.264 key frame (SPS, PPS and one IDR slice, 32x32, 4:2:0): the left half red, the right half blue; its
        // parameter sets are the first 31 bytes.
        private static readonly byte[] RedBlueH264 = Convert.FromBase64String(
            "AAABZ0LACtyWhAAAAwAEAAADAMo8SJ4AAAFozgI8gAAAAWWIhDoRigACMbHAAEIuOAAI7kRigACKbHAAEoqOAAJGNdPg");

        // An archived H.264 key frame is decoded as the server's archive readers ask its decoding service (FrameModule's
        // FrameServiceFactory over DecoderFactory): the synchronous decoder's subscriber asks for the picture
        // (RawBitmap), FFmpeg's H.264 decoder decodes it, and the picture comes back as the decoder put it out (the
        // 4:2:0 planes).
        [Fact]
        public void H264KeyFrameIsDecodedThroughTheServersDecodingService()
        {
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var service = registry.Resolve<FrameDecodingService>();

            var raw = service.CreateRawFrame(FrameTypes.Video, FrameEncodingFormats.H264I, new ReusableArray<byte>(RedBlueH264));
            raw.Frame.SpecInitData = RedBlueH264.Take(31).ToArray();
            raw.Id = new FrameId { SeqId = Guid.NewGuid(), NumInSeq = 1 };
            using (var decoder = service.CreateSoundDecoder())
            using (var picture = (SharedFrameView)decoder.DecodeVideoFrame(new FrameRef(raw, Guid.NewGuid())))
            {
                Assert.Equal(32, picture.Width);
                Assert.Equal(32, picture.Height);
                Assert.Equal(McPixelFormats.Yuv420, picture.Format);
                var planes = picture.Data;
                Assert.Equal(32 * 32 * 3 / 2, planes.Length);
                // The luma plane: red on the left (about 81), blue on the right (about 41).
                Assert.InRange(planes[5 * 32 + 4], 71, 91);
                Assert.InRange(planes[5 * 32 + 28], 31, 51);
            }
        }
    }
}
