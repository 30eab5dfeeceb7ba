using System;
using System.Collections.Generic;
using System.Diagnostics;
using Decoders.Windows.Format.CodecWrapper.Gpu;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.PlatformDependent.Daemon.Exceptions;
using QuabeTec.DecodingServer.ClientSide.VideoProviding;
using Xunit;

namespace Backend.Tests
{
    public class GpuDecodingTests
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

        // Decoding clients that share a video card tell each other their load (DxvaUsageSynchronizer over the shared
        // list in SharedMemoryBuffer): each learns the sum of the others' load on its card, not its own, and its own
        // entry is replaced, not added again.
        [Fact]
        public void DecodingClientsOnOneCardLearnEachOthersLoad()
        {
            var card = Guid.NewGuid();
            var first = new DxvaUsageSynchronizer(card);
            var second = new DxvaUsageSynchronizer(card);

            first.SyncClientsInfo(1.5, 2, out var megapixels, out var channels);
            Assert.Equal(0.0, megapixels);
            Assert.Equal(0, channels);
            second.SyncClientsInfo(2.0, 1, out megapixels, out channels);
            Assert.Equal(1.5, megapixels);
            Assert.Equal(2, channels);
            first.SyncClientsInfo(1.0, 3, out megapixels, out channels);
            Assert.Equal(2.0, megapixels);
            Assert.Equal(1, channels);
            new DxvaUsageSynchronizer(Guid.NewGuid()).SyncClientsInfo(4.0, 4, out megapixels, out channels);
            Assert.Equal(0, channels);
        }
    }
}
