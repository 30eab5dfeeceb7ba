using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The tracker plug-in (056), loaded by the server's plug-in host, follows objects on a channel's pictures.
    public class TrackerPluginTests
    {
        private const int Width = 64, Height = 48;

        private static readonly Guid AnalystId = new Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0");

        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        // The archive of a server that holds no people counting reading yet.
        private sealed class EmptyArchive : IArchiveEventsReader
        {
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo>(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { return new FindUnifiedLogEventsResult(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { return System.Threading.Tasks.Task.FromResult(new FindUnifiedLogEventsResult()); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams) { return new FindSpecialEventsResult(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                width = height = stride = format = 0;
                bytes = null;
                frameTime = null;
                return false;
            }
        }

        // A decoded BGR24 picture: grey, with a white 8x8 block whose top row is y (none when y is negative).
        private static void Decoded(FrameDecodingService service, FrameDecoder collector, int y)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < Width * Height; i++)
            {
                int row = i / Width, column = i % Width;
                for (int c = 0; c < 3; c++)
                    data[i * 3 + c] = y >= 0 && row >= y && row < y + 8 && column >= 28 && column < 36 ? (byte)250 : (byte)60;
            }
            ((IDecodedFrameListener)collector).OnFrameDecoded(DecodedFrameStatus.Decoded, (IDecodedFrame)((FrameServiceFactory)service).CreateByteSource(data, Width, Height));
            var watch = Stopwatch.StartNew();
            while (collector.DecodeNext(false) != null && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(5);
            Thread.Sleep(50);
        }

        // The tracker's analyst on a channel (wired as ServerHost.InitOneChannel and ChannelAnalyserRegistry wire one)
        // takes the channel's motion detection over; an object (a block) walking down into the alert zone (the lower
        // half) raises the zone's alert once, and once it has gone its closed track comes out with its places.
        [Fact]
        public void AnObjectEnteringTheZoneRaisesItsAlertAndItsTrackCloses()
        {
            Assert.Contains(PluginFactory.GetDeviceRegistry().Plugins, p => p.Id == new Guid("72C46AA5-D44C-44D6-9FCF-45AB8F568274"));
            Assert.True(PluginFactory.GetDeviceRegistry().Analysts.ContainsKey(AnalystId));
            var alert = new AlertSettings(AlertType.AlertOnEnterForZone) { Name = "lower half" };
            alert.Points = new List<System.Windows.Point> { new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5), new System.Windows.Point(1, 1), new System.Windows.Point(0, 1) };
            var settings = new ChannelSettings();
            settings.Alerts.Add(alert);

            var chDef = new SecChannel { Id = Guid.NewGuid(), Name = "yard", IsMotionDetectorEnabled = true };
            chDef.AnalyticModules.Add(AnalystId);
            chDef.AnalystsSettings[AnalystId] = BinarySerializer.Serialize(settings);
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var service = registry.Resolve<FrameDecodingService>();
            var toolSet = new AnalystToolSet(registry.Resolve<ICommonConfigReader>(), new EmptyArchive());
            var eventReceiver = new ServerEventReceiver(chDef.Id);
            eventReceiver.Start();
            var events = new DataQueue<CoreEvent>(10000);
            var alerts = new List<TrackAlertEvent>();
            SmoothTrackEvent closed = null;
            using (var channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = new Camera(), EventReceiver = eventReceiver })
            using (var analyser = ChannelAnalyser.CreateAnalyser(chDef, null, null, null, eventReceiver, false, null, toolSet, null, null))
            {
                var request = new IFrameSubscriber(analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                    analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
                ChannelAnalyser.RegisterVideoRequest(request, analyser.MotionDecodingRequest);
                analyser.MotionDetectionCollector = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(channel, ChannelStreamTypes.SubStreamA, request);
                channel.AttachEventQueue(Guid.NewGuid(), events);
                channel.StartEventsProcessing();
                analyser.StartAllProcessing();

                var clock = Stopwatch.StartNew();
                int n = 0;
                foreach (var y in new[] { -1, -1, 0, 8, 16, 24, 32, 40, -1, -1, -1, -1, -1, -1, -1 })
                {
                    while (clock.ElapsedMilliseconds < 200 * n)
                        Thread.Sleep(5);
                    n++;
                    Decoded(service, analyser.MotionDetectionCollector, y);
                }

                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (closed == null && DateTime.UtcNow < deadline)
                {
                    var e = events.Dequeue(1000);
                    if (e == null)
                        continue;
                    if (e.RawEvent is TrackAlertEvent)
                        alerts.Add((TrackAlertEvent)e.RawEvent);
                    closed = closed ?? e.RawEvent as SmoothTrackEvent;
                }
            }
            var raised = Assert.Single(alerts);
            Assert.Equal(alert.ProcessorGuid, raised.AlertZoneID);
            Assert.Equal(AlertType.AlertOnEnterForZone, raised.AlertType);
            Assert.NotNull(closed);
            Assert.True(closed.Accepted);
            Assert.InRange(closed.Track.Count, 4, 6);
        }

        // A movement's direction is its angle from the x axis in 0..360: straight left is 180, down-right (1, -1) is 315.
        [Fact]
        public void MovementAngleFollowsTheQuadrantOfTheVector()
        {
            Assert.Equal(180.0, TrackerGeometryHelper.ComputeAngleDegrees(-1, 0), 6);
            Assert.Equal(135.0, TrackerGeometryHelper.ComputeAngleDegrees(-1, 1), 6);
            Assert.Equal(315.0, TrackerGeometryHelper.ComputeAngleDegrees(1, -1), 6);
        }

        private static List<BlobEx> Places(params int[] xs)
        {
            var places = new List<BlobEx>();
            foreach (var x in xs)
            {
                var blob = new Blob { x = (ushort)x, y = 50, w = 10, h = 10 };
                places.Add(new BlobEx(ref blob));
            }
            return places;
        }

        // A track moving steadily keeps its first and last places when it is smoothed.
        [Fact]
        public void SmoothingASteadyTrackKeepsItsEnds()
        {
            var smoother = typeof(BlobEx).Assembly.GetType("BlobSmoother").GetMethod("Smooth");
            var smoothed = (List<BlobEx>)smoother.Invoke(null, new object[] { Places(100, 110, 120, 130, 140, 150, 160) });
            Assert.Equal(100, smoothed[0].Blob.x);
            Assert.Equal(160, smoothed[6].Blob.x);
        }

        // Simplifying a track of two places keeps both, so its crossing can still be counted.
        [Fact]
        public void SimplifyingATwoPlaceTrackKeepsBothPlaces()
        {
            var simplifier = typeof(BlobEx).Assembly.GetType("PolylineSimplifier").GetMethod("Simplify", new[] { typeof(IList<BlobEx>), typeof(int) });
            var simplified = (List<BlobEx>)simplifier.Invoke(null, new object[] { Places(10, 60), 10 });
            Assert.Equal(2, simplified.Count);
        }
    }
}
