using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;
using TrackerSettings = Gardalor.Analysis.TrackerNS.ChannelSettings;

namespace Backend.Tests
{
    // Issue 37: the people counting plug-in (008), loaded by the server's plug-in host, counts on a channel's pictures.
    public class PeopleCountingTests
    {
        private const int Width = 64, Height = 48;
        private static readonly Guid AnalystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");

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

        // A decoded BGR24 picture as the decoding service hands the analyser's collector one: grey, with a white 8x8 block
        // whose top row is y (none when y is negative) and, when y is -2, another in the top left corner; the analyser
        // takes it before the next is given.
        private static void Decoded(FrameDecodingService service, FrameDecoder collector, int y)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < Width * Height; i++)
            {
                int row = i / Width, column = i % Width;
                for (int c = 0; c < 3; c++)
                    data[i * 3 + c] = (y >= 0 && row >= y && row < y + 8 && column >= 28 && column < 36) || (y == -2 && row < 8 && column < 8) ? (byte)250 : (byte)60;
            }
            ((IDecodedFrameListener)collector).OnFrameDecoded(DecodedFrameStatus.Decoded, (IDecodedFrame)((FrameServiceFactory)service).CreateByteSource(data, Width, Height));
            var watch = Stopwatch.StartNew();
            while (collector.DecodeNext(false) != null && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(5);
            Thread.Sleep(50);
        }

        // The plug-in registers its analyst; a channel it is attached to (its default settings: one counting line across
        // the middle of the picture, people counted by their tracks) runs it in its analyser, wired as
        // ServerHost.InitOneChannel and ChannelAnalyserRegistry wire one. A person (a block) walking down across the line
        // and gone (while something blinks far off, so the detector still reports motion and the track ends) is one exit:
        // the analyst's counters event reaches the channel's event queues. A client's command asks it for its settings.
        [Fact]
        public void PersonWalkingAcrossTheLineIsCountedOnTheChannel()
        {
            object answer;
            var counted = Count(TrackerSettings.GetDefaultSettings(), new[] { -1, 2, 10, 18, 26, 34, -2, -1, -2, -1, -2, -1, -2 }, out answer);
            Assert.NotNull(counted);
            Assert.Equal(0, counted.InCount);
            Assert.Equal(1, counted.OutCount);
            Assert.Equal(Gardalor.Analysis.TrackerNS.PeopleCountingMethod.Zone, Assert.IsType<TrackerSettings>(answer).Alerts[0].PCMethod);
        }

        // Counted by optical flow: the flow of the pictures across the line, followed as clusters, counts the person as
        // exits (how many is guessed from the cluster's width against a person's: this block makes one or two).
        [Fact]
        public void PersonWalkingAcrossTheLineIsCountedByTheFlow()
        {
            var settings = TrackerSettings.GetDefaultSettings();
            settings.Alerts[0].PCMethod = Gardalor.Analysis.TrackerNS.PeopleCountingMethod.OpticalFlow;
            var walk = new List<int> { -1, -1 };
            for (int y = 0; y <= 40; y += 2)
                walk.Add(y);
            walk.AddRange(new[] { -1, -1, -1, -1, -1, -1 });
            object answer;
            var counted = Count(settings, walk, out answer);
            Assert.NotNull(counted);
            Assert.Equal(0, counted.InCount);
            Assert.InRange(counted.OutCount, 1, 2);
        }

        // The pictures (a block's top row each, -1 none, -2 only the blinking corner) given to a channel whose analyser runs
        // the analyst with these settings: its first counters event that counted someone, and its answer to the command.
        private static Tracking.Common.Events.CountersUpdatedEvent Count(TrackerSettings settings, IEnumerable<int> walk, out object answer)
        {
            Assert.True(PluginFactory.GetDeviceRegistry().Analysts.ContainsKey(AnalystId));

            var chDef = new SecChannel { Id = Guid.NewGuid(), Name = "entrance", IsMotionDetectorEnabled = true };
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
            var events = new DataQueue<CoreEvent>(1000);
            using (var channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = new Camera(), EventReceiver = eventReceiver })
            using (var analyser = ChannelAnalyser.CreateAnalyser(chDef, null, null, null, eventReceiver, false, null, toolSet, null, null))
            {
                var request = new IFrameSubscriber(analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                    analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
                ChannelAnalyser.RegisterVideoRequest(request, analyser.MotionDecodingRequest);
                analyser.MotionDetectionCollector = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(channel, ChannelStreamTypes.SubStreamA, request);
                channel.AttachEventQueue(analyser.Id, analyser.EventQueue);
                channel.AttachEventQueue(Guid.NewGuid(), events);
                channel.StartEventsProcessing();
                analyser.StartAllProcessing();

                // One picture each 200 ms (they are stamped when made): the tracks' predicted places hold on a loaded machine.
                var clock = Stopwatch.StartNew();
                int n = 0;
                foreach (var y in walk)
                {
                    while (clock.ElapsedMilliseconds < 200 * n)
                        Thread.Sleep(5);
                    n++;
                    Decoded(service, analyser.MotionDetectionCollector, y);
                }

                Tracking.Common.Events.CountersUpdatedEvent counted = null;
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (counted == null && DateTime.UtcNow < deadline)
                {
                    var e = events.Dequeue(1000);
                    var counters = e == null ? null : e.RawEvent as Tracking.Common.Events.CountersUpdatedEvent;
                    if (counters != null && counters.InCount + counters.OutCount > 0)
                        counted = counters;
                }
                answer = analyser.ProcessRequest(0, AnalystId, new Tracking.Common.Command(Gardalor.Analysis.TrackerNS.CommandType.GetSettings));
                return counted;
            }
        }

        // The 3D (depth camera) client plug-in (032/057), loaded by the server's plug-in host: its analyst client and, for
        // its kind, its live visualiser; the client hands the configurator a copy of the channel's settings, not the same object.
        [Fact]
        public void DepthCameraClientPluginRegistersItsClientAndVisualiser()
        {
            var kind = new Guid("19E81851-F745-4F71-AE70-1D4B7BC3900B");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Contains(registry.RTVisualizers, p => p.Key.Name == "PeopleCountingVisualiser" && p.Value.SequenceEqual(new[] { kind }));
            var clientType = registry.AnalystClientTypes.Single(t => t.Name == "PerseeAnalystClient");
            var client = (Gardalor.Analysis.IVideoAnalystClient)Activator.CreateInstance(clientType);
            var settings = PeopleCounting3D.Common.ChannelSpecificSettings.GetDefaultSettings();
            var copy = (PeopleCounting3D.Common.ChannelSpecificSettings)client.GetChannelSpecificSettingsCopy(settings);
            Assert.NotSame(settings, copy);
            Assert.Equal(settings.MinHumanHeight, copy.MinHumanHeight);
        }
    }
}
