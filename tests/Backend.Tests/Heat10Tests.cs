using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using HeatMaps.GUI.Report;
using Xunit;

namespace Backend.Tests
{
    // Issue 39, part heat10: 019's heat map report (HeatMapsReport, its settings screens) comes in. The report and its
    // screens hold WPF-typed fields, and the days of the week are WPF-backed combo items, so the report's request is
    // followed through its settings' view model, HeatMapsReportSettingsViewModel, on the paths the report checks
    // before it builds: the view model turns the settings into the heat map's search criteria or says what is wrong.
    public class Heat10Tests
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
    }
}
