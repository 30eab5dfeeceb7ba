using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;
using PeopleCounting.Client.GUI.Configurator;
using PeopleCounting.Common;
using Xunit;
using TrackerSettings = Gardalor.Analysis.TrackerNS.ChannelSettings;

namespace Backend.Tests
{
    // People counting: the plug-in (008), loaded by the server's plug-in host, counts on a channel's pictures; its 2D
    // and 3D client plug-ins register their clients, visualisers and report; the report (004) reads each chosen
    // channel's counting variant from the configuration (PcVariantHelper, as the report and its Excel exporter call it)
    // through the server's analysts' tool set; the 2D configurator (004's settings editor view model, as the analyst
    // client's ShowSettings makes it from the channel's settings and the client's settings host and reads the edited
    // alert back from it); the server analyst's scheduled report (089's generator, which the analyst hands its channel
    // and archive).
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

        // The 3D counter's contour: one without points compares as a value, not by throwing.
        [Fact]
        public void ContourWithoutPointsEqualsOnlyAnotherWithoutPoints()
        {
            var empty = default(PeopleCounting3D.Common.Contour);
            var square = new PeopleCounting3D.Common.Contour(new[] { new Point(0, 0), new Point(1, 1) });
            Assert.True(empty.Equals(default(PeopleCounting3D.Common.Contour)));
            Assert.False(empty.Equals(square));
            Assert.False(square.Equals(empty));
        }

        // Equal contours and trajectories held in separate arrays are found as keys of a hash set.
        [Fact]
        public void EqualContoursAndTrajectoriesInSeparateArraysAreFoundInAHashSet()
        {
            var contours = new HashSet<PeopleCounting3D.Common.Contour> { new PeopleCounting3D.Common.Contour(new[] { new Point(1, 2), new Point(3, 4) }) };
            Assert.Contains(new PeopleCounting3D.Common.Contour(new[] { new Point(1, 2), new Point(3, 4) }), contours);
            var trajectories = new HashSet<PeopleCounting3D.Common.Trajectory> { new PeopleCounting3D.Common.Trajectory(7, new[] { new Point(1, 2), new Point(3, 4) }) };
            Assert.Contains(new PeopleCounting3D.Common.Trajectory(7, new[] { new Point(1, 2), new Point(3, 4) }), trajectories);
        }

        [Fact]
        public void TwoDimensionalClientPluginRegistersItsClientAndVisualiser()
        {
            var analystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Contains(registry.RTVisualizers, p => p.Key.Name == "PeopleCountingVisualizer" && p.Value.SequenceEqual(new[] { analystId }));
            // Mono cannot load the client's WPF fields (its settings window), so the type is read, not made.
            var clientType = registry.AnalystClientTypes.Single(t => t.Name == "PeopleCountingAnalystClient" && t.GUID == analystId);
            Assert.Contains(typeof(IVideoAnalystClient), clientType.GetInterfaces());
            Assert.Contains(typeof(IPeopleCountingClient), clientType.GetInterfaces());
        }

        private static SecChannel Channel(CommonConfig config, string name, PeopleCountingVariant? variant)
        {
            var channel = new SecChannel { Name = name };
            if (variant.HasValue)
            {
                var settings = TrackerSettings.GetDefaultSettings();
                settings.Alerts[0].PCVariant = variant.Value;
                channel.AnalyticModules.Add(AnalystId);
                channel.AnalystsSettings[AnalystId] = BinarySerializer.Serialize(settings);
            }
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            return channel;
        }

        // Two entrances that count only who comes in and a channel without the counter (the default variant): the report
        // labels its columns with OnlyIn for the two, and with the default once the third is chosen too.
        [Fact]
        public void ReportVariantIsTheChannelsOwnOnlyWhenAllAgree()
        {
            var config = new CommonConfig();
            var a = Channel(config, "entrance A", PeopleCountingVariant.OnlyIn);
            var b = Channel(config, "entrance B", PeopleCountingVariant.OnlyIn);
            var hall = Channel(config, "hall", null);
            var reader = new AnalystToolSet(new CommonConfigHolder(config), new NoArchive()).ConfigReader;

            var variants = PcVariantHelper.GetPcVariants(reader, new List<Guid> { a.Id, b.Id, hall.Id });
            Assert.Equal(PeopleCountingVariant.OnlyIn, variants[a.Id]);
            Assert.Equal(PeopleCountingVariant.Default, variants[hall.Id]);

            var entrances = PcVariantHelper.GetPcVariants(reader, new List<Guid> { a.Id, b.Id });
            Assert.Equal(PeopleCountingVariant.OnlyIn, PcVariantHelper.GetPcVariantForAllChannels(entrances));
            Assert.Equal(PeopleCountingVariant.Default, PcVariantHelper.GetPcVariantForAllChannels(variants));
        }

        // The 2D client plug-in, loaded by the server's plug-in host, registers the people counting report, attached to the
        // 2D and 3D analysts (Mono cannot load the report's WPF fields, so the type is read, not made).
        [Fact]
        public void ClientPluginRegistersTheReportForBothAnalysts()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var report = Assert.Single(registry.ReportTypes, t => t.FullName == "PeopleCounting.Client.GUI.Report.PeopleCountingReport");
            var attached = report.GetCustomAttributes(typeof(Gardalor.GUI.Reports.ReportAttachToPluginAttribute), false)
                .Cast<Gardalor.GUI.Reports.ReportAttachToPluginAttribute>().Select(a => a.PluginId).ToList();
            Assert.Contains(AnalystId, attached);
            Assert.Contains(new Guid("19E81851-F745-4F71-AE70-1D4B7BC3900B"), attached);
        }

        private sealed class NoArchive : Gardalor.Archiving.IArchiveEventsReader
        {
            public List<Gardalor.Archiving.RawChannelInfo> GetChannels(Guid? filteredPlugin) { throw new NotSupportedException(); }
            public List<Gardalor.Archiving.EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { throw new NotSupportedException(); }
            public Gardalor.Archiving.FindUnifiedLogEventsResult FindUnifiedLogEvents(Gardalor.Archiving.UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public System.Threading.Tasks.Task<Gardalor.Archiving.FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(Gardalor.Archiving.UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public Gardalor.Archiving.FindSpecialEventsResult FindSpecialEvents(Gardalor.Archiving.SpecialEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, Gardalor.Archiving.FrameSearchDirection dir = Gardalor.Archiving.FrameSearchDirection.Nearest)
            {
                throw new NotSupportedException();
            }
        }

        // The archive of the analyst's server: the channel's counter readings (running totals) as the analyst stored them.
        private sealed class Archive : IArchiveEventsReader
        {
            public readonly Guid Channel = Guid.NewGuid();
            public readonly List<PeopleCountingEvent> Readings = new List<PeopleCountingEvent>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo> { new RawChannelInfo(Channel, "Entrance", "127.0.0.1") }; }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { throw new NotSupportedException(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest) { throw new NotSupportedException(); }

            // The readings of the asked type and channel within the times, the earliest first or the latest first.
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                IEnumerable<PeopleCountingEvent> found = Readings.Where(e => p.SelectedChannels.Contains(Channel) && e.GetType().GUID == p.SelectedEventTypeId
                    && e.EventTime >= p.StartTime && e.EventTime <= p.FinishTime).OrderBy(e => e.EventTime);
                if (!p.IsSearchFromBegin)
                    found = found.Reverse();
                return new FindSpecialEventsResult(null, found.Skip(p.Offset).Take(p.Limit)
                    .Select(e => (IArchiveEvent)new ArchivedEvent { ChannelId = Channel, RawEvent = e }).ToArray());
            }
        }

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
        }

        private sealed class Host : ISettingsHost
        {
            public object CommonConfig { get { return null; } }
            public void SetFramesHandler(OnFrameReceivedHandler handler) { }
            public string ServerUrl { get { return "127.0.0.1"; } }
            public object GetAdditionalInfoFromServer() { return null; }
            public object GetAdditionalInfoFromServer(object request) { return null; }
            public ChannelSettingsInfo GetChannelSettingsInfo() { return new ChannelSettingsInfo(); }
        }

        // A line counted by optical flow, its first direction the entry, counts saved hourly in daily files: the user turns
        // the direction round and asks for weekly sums. The alert handed back keeps the method, the line as loaded and the
        // folder, has the other direction, and its file period follows the longer sums (a file never holds less than a sum).
        [Fact]
        public void ConfiguratorHandsBackTheEditedAlert()
        {
            var channel = TrackerSettings.GetDefaultSettings();
            var alert = channel.Alerts[0];
            alert.PCMethod = PeopleCountingMethod.OpticalFlow;
            alert.IsFirstDirectionEnter_PeopleCounting = true;
            alert.Points = new System.Collections.Generic.List<Point> { new Point(0.2, 0.3), new Point(0.8, 0.6) };
            alert.IsSavePCData = true;
            alert.PathToSavedPCData = "/var/tmp/pc";
            alert.SavePCDataDuration = PeopleCountingReportPeriodDuration.Hour;
            alert.SavePCDataUnloadFrequency = PeopleCountingReportPeriodDuration.Day;

            var vm = new PeopleCountingSettingsEditorVm(new PluginSettings { channelSpecificSettings = channel, generalSettings = new GeneralSettings() }, new Host());
            Assert.True(vm.IsOpticalFlowSelected);
            vm.ChangeDirectionCommand.Execute(null);
            vm.SavePCDataDuration = PeopleCountingReportPeriodDuration.Week;

            var edited = vm.GetChannelSettings();
            Assert.Equal(AlertType.PeopleCounting, edited.AlertType);
            Assert.Equal(PeopleCountingMethod.OpticalFlow, edited.PCMethod);
            Assert.False(edited.IsFirstDirectionEnter_PeopleCounting);
            Assert.Equal(new Point(0.2, 0.3), edited.Points[0]);
            Assert.Equal(new Point(0.8, 0.6), edited.Points[1]);
            Assert.True(edited.IsSavePCData);
            Assert.Equal("/var/tmp/pc", edited.PathToSavedPCData);
            Assert.Equal(PeopleCountingReportPeriodDuration.Week, edited.SavePCDataDuration);
            Assert.Equal(PeopleCountingReportPeriodDuration.Week, edited.SavePCDataUnloadFrequency);
            Assert.Empty(vm.GetGeneralSettings().CountingZones);
        }

    
        // A three-hour CSV report in hours: the analyst the plug-in host makes for the channel (as its channel analyser makes
        // and starts it) answers with one row an hour, each the rise of the running totals within its hour measured from
        // the last reading before it (the one before the report for the first hour); an hour without readings counts none.
        [Fact]
        public void ScheduledReportCountsEachHourFromTheArchivedTotals()
        {
            var archive = new Archive();
            var nine = new DateTime(2026, 11, 3, 9, 0, 0, DateTimeKind.Local).ToUniversalTime();
            foreach (var r in new[] { new[] { -30, 5, 2 }, new[] { 20, 7, 2 }, new[] { 50, 9, 3 }, new[] { 130, 12, 6 } })
                archive.Readings.Add(new PeopleCountingEvent { EventTime = nine.AddMinutes(r[0]), InCount = r[1], OutCount = r[2] });

            // The server's plug-in host loaded the analyst's plug-in and both common ones, which register its readings' event.
            var host = PluginFactory.GetDeviceRegistry();
            foreach (var name in new[] { "PeopleCounting.Server", "PeopleCounting.Common", "PeopleCounting3D.Common" })
                Assert.Contains(host.Plugins, p => p.Name == name);
            Assert.Contains(typeof(PeopleCountingEvent), host.ExternalEventTypes);
            var analyst = host.CreateAnalyst(AnalystId);
            analyst.GenerateEvent = (rawEvent, isAlarm) => { };
            analyst.ReplaceMotionDetector = detector => { };
            analyst.Initialize(archive.Channel, new AnalystToolSet(new CommonConfigHolder(new CommonConfig()), archive), new PluginEnvironment
            {
                pluginSettings = new PluginSettings { channelSpecificSettings = TrackerSettings.GetDefaultSettings() },
                // The channel analyser's motion zone: the whole picture.
                channelSettings = new PluginChannelSettings { mdZones = new List<MDZone> { new MDZone(new byte[,] { { 1 } }, 10f, 0f, 0f, Guid.NewGuid()) } }
            });
            try
            {
                var settings = new PeopleCountingScheduledReportSettings(TimeSpan.FromHours(1))
                {
                    Period = new ReportPeriod(nine.AddHours(3), TimeSpan.FromHours(3)), ScheduledReportType = ScheduledReportType.Csv,
                    ChannelIds = new List<Guid> { archive.Channel },
                    Intervals = new List<TimeInterval> { new TimeInterval(DateTime.MinValue, DateTime.MinValue.AddDays(1)) },
                };
                var task = ((IScheduledReportGenerator)analyst).GenerateReportAsync(settings, CancellationToken.None);
                Assert.True(task.Wait(30000));
                var report = Assert.Single(Assert.IsType<CsvReportResult>(task.Result).CsvReports);
                Assert.Equal("Entrance", report.CameraName);
                var rows = report.CsvString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var counts = rows.SkipWhile(row => row != "From;To;In;Out").Skip(1).Select(row => string.Join(";", row.Split(';').Skip(2))).ToList();
                Assert.Equal(new[] { "4;1", "0;0", "3;3" }, counts);
            }
            finally
            {
                analyst.Dispose();
            }
        }
    }
}
