using System;
using Gardalor;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class DecodingFactoryTests
    {
        // A video card that decodes H.264 at any size and is never overloaded.
        sealed class Card : IDxvaControllerParamsProvider, IFrameSizeProvider
        {
            public bool IsResolutionSupported(Int32Size size) { return false; }
            public bool IsHardwareAccelerated() { return true; }
            public bool SupportsCodec() { return false; }
            public bool SupportsInterlacing() { return false; }
            public bool SupportsScaling() { return false; }
            public double MaximumCapacityFor536870912Resolution => 4;
            public double MaximumCapacityFor536870912ResolutionH265 => 100;
            public double MaximumCapacityFor320x240Resolution => 100;
            public double MaxDecodingChannels => 4;
            public double MaxDecodingMps => 100;
            public double MaxDecodingMpsWhenGpuEnable => 100;
            public double MaxDecodeDelayMs => 100;
            public double MaxDecodeDelayMsWhenGpuEnable => 100;
            public Int32Size GetFrameSize(ChannelStreamKey channelKey) { return new Int32Size(640, 480); }
        }

        static readonly DecodeRequest H264 = new DecodeRequest { StreamType = StreamTypes.Main, VideoStreamFormat = VideoStreamFormats.H264 };

        [Fact]
        public void WithoutGpuRenderingEveryChannelDecodesOnTheCpu()
        {
            var card = new Card();
            var balancer = new DxvaBalancer(card, card, new VideoRenderParams());

            using (var session = balancer.CreateChannel(Guid.NewGuid(), true))
            {
                var plain = Assert.IsType<EventSubscription>(session);
                Assert.False(plain.Matches(H264));
            }
            balancer.GetBalanceState(out double megapixels, out int channels);
            Assert.Equal(0, megapixels);
            Assert.Equal(0, channels);
        }

        [Fact]
        public void GpuPlaceIsReservedOnceAndAFailedChannelGoesBackToTheCpu()
        {
            var card = new Card();
            var balancer = new DxvaBalancer(card, card, new VideoRenderParams { UseGpuRendering = true });
            var id = Guid.NewGuid();

            using (var session = balancer.CreateChannel(id, true))
            {
                var channel = Assert.IsType<DxvaChannel>(session);
                Assert.True(channel.CanDecode(H264));
                Assert.True(channel.CanDecode(H264));
                balancer.GetBalanceState(out double megapixels, out int channels);
                Assert.Equal(1, channels);
                Assert.Equal(7.68, megapixels, 3);

                Assert.False(channel.CanDecode(new DecodeRequest { StreamType = StreamTypes.Main, VideoStreamFormat = VideoStreamFormats.H264, IsFullscreenChannel = true }));

                bool updated = false;
                channel.ChannelUpdated += () => updated = true;
                balancer.OnGpuSubscriberFailed(new ChannelSizeKey(new ChannelStreamKey(id, StreamTypes.Main), new Int32Size(640, 480)));
                Assert.True(updated);
                Assert.False(channel.CanDecode(H264));
            }
        }
    }
}
