using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The decoding system's GOP analyser, which lets the decoding skip a stream's dependent frames.
    public class DecodingChainTests
    {
        static readonly DateTime Start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

        // Frames from..to of an H.264 stream at 25 fps with a key frame every gop frames, as the decoding system hands
        // each one to its GOP analyser.
        static void Feed(GopAnalyser analyser, int from, int to, int gop)
        {
            for (var i = from; i < to; i++)
            {
                var data = new ByteArrayReference(new byte[] { 1 });
                var frame = RawFrameWrapper.CreateFromRawFrame(i % gop == 0 ? (RawFrame)new RawH264IFrame(data) : new RawH264PFrame(data));
                frame.DependenciesCount = i % gop == 0 ? 0 : 1;
                frame.TimeStamp = Start.AddMilliseconds(40 * i);
                analyser.CheckChannelAnalyserParams(frame, VideoRequiredFramesSkippingModes.Auto);
            }
        }

        // The analyser judges the stream every two seconds: key frames one second apart let the decoding skip the
        // dependent frames (the analyser is on), key frames four seconds apart do not.
        [Fact]
        public void GopAnalyserTurnsOnForStreamsWithNearKeyFramesOnly()
        {
            var near = new GopAnalyser();
            var far = new GopAnalyser();
            Feed(near, 0, 150, 25);
            Feed(far, 0, 600, 100);
            Assert.False(near.AnalyserEnabled);

            Thread.Sleep(2100);
            Feed(near, 150, 151, 25);
            Feed(far, 600, 601, 100);

            Assert.True(near.AnalyserEnabled);
            Assert.False(far.AnalyserEnabled);
        }
    }
}
