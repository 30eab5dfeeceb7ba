using Decoders.Windows.Format.CodecWrapper.Gpu;
using Xunit;

namespace Backend.Tests
{
    public class Common095Tests
    {
        // A GPU decoding engine's profile: Intel Quick Sync 2 decodes up to 4K with 16 reference frames and
        // 25 * 1920 * 1080 * 8 / 1e6 = 414.72 of throughput; an engine the table does not know decodes nothing.
        [Fact]
        public void GpuDecoderProfileTellsTheEngineLimits()
        {
            var quickSync = GpuDecoderProfile.FromDecoderType(GpuVideoDecoderTypes.IntelQuickSync2);
            Assert.True(quickSync.IsSupported);
            Assert.Equal(16, quickSync.ReferenceFrames);
            Assert.Equal(414.72, quickSync.MaxThroughput, 6);
            Assert.True(quickSync.SupportsResolution(3840, 2160));
            Assert.False(quickSync.SupportsResolution(4096, 2160));

            var none = new GpuDecoderProfile();
            Assert.Equal("Unknown/NoEngine", none.Name);
            Assert.False(none.SupportsResolution(640, 480));
        }
    }
}
