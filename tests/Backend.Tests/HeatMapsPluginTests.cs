using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using HeatMaps.GUI.Report;
using Xunit;

namespace Backend.Tests
{
    // The heat map plug-ins, loaded by the server's plug-in host (PluginFactory): 019's analyst plug-in, the client
    // plug-in (037, "HeatMaps.Client") picked up from the library beside it, and 023's common plug-in
    // ("HeatMaps.Common"). The client plug-in's Initialize registers its analyst client, 019's visualizer (WPF-typed
    // fields: under Mono the host logs it "not initialized") and 019's field-of-view picture provider; so the client is
    // taken from the plug-in's assembly by its name, as the host registers it, and no WPF type is read. 019's heat map
    // report (HeatMapsReport, its settings screens) holds WPF-typed fields, and the days of the week are WPF-backed
    // combo items, so the report's request is followed through its settings' view model,
    // HeatMapsReportSettingsViewModel, on the paths the report checks before it builds: the view model turns the
    // settings into the heat map's search criteria or says what is wrong. The heat map analyst is made and initialized
    // as a channel's analyser makes it (Create, Frame: the queue and crowd counter analysts are made the same way), on
    // pictures with the motion the server's detector found.
    public class HeatMapsPluginTests
    {
        [Fact]
        public void HeatMapReportRefusesHoursEndingBeforeTheyStart()
        {
            var settings = new HeatMapsReportSettingsViewModel(new ClientTools()) { HoursFromString = "18", HoursToString = "6" };
            var errors = new List<string>();
            settings.ExeptionOccured += errors.Add;

            var request = settings.FillRequest(Guid.NewGuid(), new List<Guid>(), DateTime.UtcNow.AddHours(-1), DateTime.UtcNow);

            Assert.Null(request);
            Assert.Equal(new[] { Localization.Strings.Plugins.HeatMaps.HeatMapWrongRequestSettings }, errors);
        }

        [Fact]
        public void HeatMapReportRefusesAPeriodEndingBeforeItStarts()
        {
            var settings = new HeatMapsReportSettingsViewModel(new ClientTools());
            var errors = new List<string>();
            settings.ExeptionOccured += errors.Add;

            var request = settings.FillRequest(Guid.NewGuid(), new List<Guid>(), DateTime.UtcNow, DateTime.UtcNow.AddHours(-1));

            Assert.Null(request);
            Assert.Equal(new[] { Localization.Strings.Plugins.HeatMaps.BeginTimeMoreThanFinishTime }, errors);
        }

        // The report's state: the settings' render parameters (their legend, the checked channels, the request) make the
        // report's picture service (HeatMapImageService, as the report makes it) flag the channels with stored heat
        // map dumps in the period and not the others, which the report tells as no data (no header: it names the channel).
        [Fact]
        public void HeatMapReportFlagsTheChannelsWithStoredMotion()
        {
            var archive = new DumpArchive { ChannelWithDump = Guid.NewGuid() };
            var quiet = Guid.NewGuid();
            var channels = new List<Guid> { archive.ChannelWithDump, quiet };
            var settings = new HeatMapsReportSettingsViewModel(new ClientTools { Archive = archive }) { IsShowHeader = false };
            var request = new HeatMapSearchCriteria
            {
                ChannelId = quiet, FromTime = DateTime.UtcNow.AddHours(-1), ToTime = DateTime.UtcNow.AddHours(1),
                StartHour = 0, EndHour = 24, DaysOfWeek = new List<object> { 1, 2, 3, 4, 5, 6, 0 }, ChannelIds = channels
            };

            var state = settings.GetHeatMapReportMultiChannelSettings(channels, request, settings.ReportSize, settings.HmImageGenerator);
            using (var pictures = new HeatMapImageService(state.ArchiveEventsReader, state.PluginsConfigReader))
            {
                pictures.ApplyOptions(state);

                Assert.Same(settings.HmImageGenerator, state.Legend);
                var flags = pictures.GetImageFlags();
                Assert.True(flags[archive.ChannelWithDump]);
                Assert.False(flags[quiet]);
            }
        }

        private sealed class ClientTools : IPluginClientToolSet
        {
            public DumpArchive Archive { get; set; }
            public IArchiveEventsReader ArchiveEventsReader => Archive;
            public IToStringConverter ToStringConverter => null;
            public IImageResizer ImageResizer => null;
            public bool CanUseDatabase => false;
            public bool CanUseReports => true;
            public bool CanAccessEditingAnalystPluginsInClient => false;
            public IPluginsConfigReader ConfigReader => Archive;
            public IInteractionController InteractionController => null;
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command) => new Dictionary<Guid, object>();
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, RawEvent, bool> handler) { }
        }

        // The archive as the heat map pictures read it: one channel's stored dump (motion in one cell) in any period
        // asked, a black picture at any time; the configuration has no channel (no rotation).
        private sealed class DumpArchive : IArchiveEventsReader, IArchiveEvent, IPluginsConfigReader
        {
            public Guid ChannelWithDump { get; set; }
            public Guid ChannelId => ChannelWithDump;
            public RawEvent RawEvent { get; } = new HeatMaps.Logic.HeatMapDbDumpEvent(new HeatMaps.Logic.MotionActivity<byte>
                { Width = 4, Height = 3, Field = new byte[] { 0, 0, 0, 0, 0, 200, 0, 0, 0, 0, 0, 0 } }) { EventTime = DateTime.UtcNow };
            public EventCategories EventCategory => EventCategories.None;
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { throw new NotSupportedException(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { throw new NotSupportedException(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                width = 4; height = 3; stride = 12; format = 24; bytes = new byte[36]; frameTime = time;
                return true;
            }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                bool found = p.SelectedChannels.Contains(ChannelWithDump) && RawEvent.GetType().GUID == p.SelectedEventTypeId;
                return new FindSpecialEventsResult(null, found ? new IArchiveEvent[] { this } : new IArchiveEvent[0]);
            }
            public SecChannel FindChannel(Guid channelId) { return null; }
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId) { throw new NotSupportedException(); }
            public object FindGeneralPluginSettings(Guid pluginId) { throw new NotSupportedException(); }
            public bool ConfigExists { get { return true; } }
            public IEnumerable<SecChannel> GetChannels() { throw new NotSupportedException(); }
            public ISecObjectDescription RootSecObjectDescription { get { return new ConfigRootDescription(GetChannels()); } }
            public Guid GetServerIdByChannel(Guid channelId) { throw new NotSupportedException(); }
            public string GetServerName(Guid serverId) { throw new NotSupportedException(); }
            public Guid GetSystemIdByServer(Guid serverId) { throw new NotSupportedException(); }
            public string GetSystemName(Guid systemId) { throw new NotSupportedException(); }
            public IEnumerable<IPlanDescription> GetPlans() { throw new NotSupportedException(); }
        }

        [Fact]
        public void HostPicksUpTheHeatMapClientPluginBesideTheAnalystPlugin()
        {
            var host = PluginFactory.GetDeviceRegistry();

            Assert.Contains(host.Plugins, p => p.Name == "HeatMaps.Client" && p.Id == new Guid("662A045C-DF42-4728-9EFA-E36DD3CE053B"));
            Assert.Contains(host.Plugins, p => p.Id == new Guid("2FEC4CBE-9308-467B-A95D-1261926ED316"));
        }

        // The client hands out a copy of a channel's settings, so an editor's changes leave the stored ones as they were.
        [Fact]
        public void HeatMapClientCopiesTheChannelSettings()
        {
            var type = typeof(PluginFactory).Assembly.GetType("HeatMapAnalystClient");
            Assert.Equal(new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124"), type.GUID);
            var client = (Gardalor.Analysis.IVideoAnalystClient)Activator.CreateInstance(type, true);
            var settings = new HeatMaps.Logic.HeatMapChannelSpecificSettings { IsSaveHMData = true, NeedToShowHeatMap = true };

            var copy = (HeatMaps.Logic.HeatMapChannelSpecificSettings)client.GetChannelSpecificSettingsCopy(settings);
            copy.IsSaveHMData = false;

            Assert.NotSame(settings, copy);
            Assert.True(copy.NeedToShowHeatMap);
            Assert.True(settings.IsSaveHMData);
            Assert.Empty(client.GetZones(settings));
        }

        // 019's heat map report, registered by 019's heat map plug-in as its other version (HeatMapPlugin.2.cs, left
        // out) registers it, for the heat map analyst.
        [Fact]
        public void HeatMapPluginRegistersItsReportForTheHeatMapAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var analyst = new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124");

            Assert.True(registry.Analysts.ContainsKey(analyst));
            var report = Assert.Single(registry.ReportTypes, t => t.FullName == "HeatMaps.GUI.Report.HeatMapsReport");
            var attached = report.GetCustomAttributes(typeof(Gardalor.GUI.Reports.ReportPluginAttribute), false)
                .Cast<Gardalor.GUI.Reports.ReportPluginAttribute>().Single();
            Assert.Equal(analyst, attached.PluginId);
        }

        internal static readonly List<KeyValuePair<RawEvent, bool>> Raised = new List<KeyValuePair<RawEvent, bool>>();

        internal static VideoAnalyst Create(Guid analystId, object channelSettings)
        {
            EventCatalog.GetReadOnlyECD();
            var analyst = PluginFactory.GetDeviceRegistry().CreateAnalyst(analystId);
            Assert.NotNull(analyst);
            analyst.GenerateEvent = (e, alarm) => { lock (Raised) Raised.Add(new KeyValuePair<RawEvent, bool>(e, alarm)); };
            analyst.Initialize(Guid.NewGuid(), null,
                new PluginEnvironment { pluginSettings = new PluginSettings { channelSpecificSettings = channelSettings }, channelSettings = new PluginChannelSettings() });
            return analyst;
        }

        // A 40x30 motion map with one filled 10x10 object at (x, y), its 160x120 grey picture and background.
        internal static void Frame(VideoAnalyst analyst, DateTime time, int x, int y)
        {
            var map = new short[30, 40];
            var xs = new List<short>();
            var ys = new List<short>();
            for (int r = y; r < y + 10; r++)
                for (int c = x; c < x + 10; c++)
                {
                    map[r, c] = 1;
                    xs.Add((short)c);
                    ys.Add((short)r);
                }
            var motion = new MotionMap(map, new List<MotionObject> { new MotionObject(xs.ToArray(), ys.ToArray(), 40, 30) });
            var image = new ImageData(160, 120, new byte[160 * 120 * 3], time, 24, 160 * 3);
            analyst.ProcessFrame(image, motion, new BackgroundImage { Background = new ImageData(image) });
        }

        // 023's common plug-in ("HeatMaps.Common") is loaded by the server's plug-in host beside 019's analyst plug-in,
        // and the heat map events it names are known to the server.
        [Fact]
        public void ServerLoadsTheHeatMapsCommonPlugin()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p.Name == "HeatMaps.Common" && p.Id == new Guid("1C8EF689-8B68-4E60-ADD7-F95F8F55E84D"));
            Assert.Contains(typeof(HeatMaps.Logic.HeatMapDbDumpEvent), host.ExternalEventTypes);
        }

        // The archive as the heat map pictures read it: the stored dump events of the asked type and channels in the asked
        // time, a page at most, and a black picture at any time; and the server's configuration (no channel: no rotation).
        private sealed class HeatArchive : IArchiveEventsReader, IArchiveEvent, IPluginsConfigReader
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { throw new NotSupportedException(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { throw new NotSupportedException(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                width = 4; height = 3; stride = 12; format = 24; bytes = new byte[36]; frameTime = time;
                return true;
            }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                bool found = p.SelectedChannels.Contains(ChannelId) && RawEvent.GetType().GUID == p.SelectedEventTypeId
                    && RawEvent.EventTime >= p.StartTime && RawEvent.EventTime <= p.FinishTime;
                return new FindSpecialEventsResult(null, found ? new IArchiveEvent[] { this } : new IArchiveEvent[0]);
            }
            public SecChannel FindChannel(Guid channelId) { return null; }
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId) { throw new NotSupportedException(); }
            public object FindGeneralPluginSettings(Guid pluginId) { throw new NotSupportedException(); }
            public bool ConfigExists { get { return true; } }
            public IEnumerable<SecChannel> GetChannels() { throw new NotSupportedException(); }
            public ISecObjectDescription RootSecObjectDescription { get { return new ConfigRootDescription(GetChannels()); } }
            public Guid GetServerIdByChannel(Guid channelId) { throw new NotSupportedException(); }
            public string GetServerName(Guid serverId) { throw new NotSupportedException(); }
            public Guid GetSystemIdByServer(Guid serverId) { throw new NotSupportedException(); }
            public string GetSystemName(Guid systemId) { throw new NotSupportedException(); }
            public IEnumerable<IPlanDescription> GetPlans() { throw new NotSupportedException(); }
        }

        // The heat map analyst (019) counts each motion cell over the pictures it samples and, 15 minutes of pictures on,
        // raises the counts scaled to 0..255 (HeatMapDbDumpEvent): an object seen twice is 255, one seen once 127. The
        // heat map picture is built from the stored dumps (HeatMapImageService, 800x600): red where most motion was.
        [Fact]
        public void HeatMapAnalystDumpsTheMotionItCountedAndThePictureIsBuiltFromTheDump()
        {
            lock (Raised) Raised.Clear();
            var analyst = Create(new Guid("EDF48EE0-78B0-45C0-93A0-98E739996124"), new HeatMaps.Logic.HeatMapChannelSpecificSettings());
            var start = DateTime.UtcNow;
            Frame(analyst, start.AddSeconds(1), 5, 5);
            Frame(analyst, start.AddSeconds(2), 5, 5);
            Frame(analyst, start.AddMinutes(16), 20, 15);
            analyst.Dispose();
            HeatMaps.Logic.HeatMapDbDumpEvent dump;
            lock (Raised)
                dump = Assert.IsType<HeatMaps.Logic.HeatMapDbDumpEvent>(Assert.Single(Raised, e => e.Key is HeatMaps.Logic.HeatMapDbDumpEvent).Key);
            Assert.Equal(new[] { 40, 30 }, new[] { dump.Width, dump.Height });
            Assert.Equal(new byte[] { 0, 255, 127 }, new[] { dump.SerializedAggregator[0], dump.SerializedAggregator[6 * 40 + 6], dump.SerializedAggregator[16 * 40 + 21] });

            dump.EventTime = start.AddMinutes(16);
            var archive = new HeatArchive { ChannelId = Guid.NewGuid(), RawEvent = dump };
            using (var service = new HeatMapImageService(archive, archive))
            {
                service.ApplyOptions(ImageRenderParameters.Create(archive, archive, new List<Guid> { archive.ChannelId }, start, start.AddHours(1)));
                var picture = service.GetThumbnail(archive.ChannelId);
                Assert.Equal(new Size(800, 600), picture.Size);
                var hot = picture.GetPixel(6 * 20 + 10, 6 * 20 + 10);
                var cold = picture.GetPixel(10, 10);
                Assert.True(hot.A > 0 && hot.R > 200 && hot.G < 60 && hot.B < 60, hot.ToString());
                Assert.True(cold.B > 200 && cold.R < 60, cold.ToString());
            }
        }
    }
}
