using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Queues;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")]
    public class FrameRateLimiterTests
    {
        [Fact]
        public void FrameRateLimiterPacesFramesByTheirTimestampsAtTheGivenSpeed()
        {
            var handed = new System.Collections.Generic.List<DateTime>();
            var limiter = new FrameRateLimiter(2.0, frame => handed.Add(frame.TimeStamp));
            var start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            var memory = new BytesMemoryManager(1 << 20, 4096);

            limiter.ProcessFrame(new RawH264PFrame(memory.CreateReferencedBytes(4)) { TimeStamp = start });
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // 400 ms of stream time at double speed: about 200 ms of waiting.
            limiter.ProcessFrame(new RawH264PFrame(memory.CreateReferencedBytes(4)) { TimeStamp = start.AddMilliseconds(400) });
            watch.Stop();

            Assert.InRange(watch.ElapsedMilliseconds, 150, 900);
            Assert.Equal(new[] { start, start.AddMilliseconds(400) }, handed);
        }
    }
}
