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
using Xunit;

namespace Backend.Tests
{
    // Issue 39: the heat map, queue counter and crowd counter analysts, registered by their plug-ins and loaded by the
    // server's plug-in host (PluginFactory), made and initialized as a channel's analyser makes them, on pictures with
    // the motion the server's detector found.
    public class QueueCrowdHeatTests
    {
        private static readonly List<KeyValuePair<RawEvent, bool>> Raised = new List<KeyValuePair<RawEvent, bool>>();

        private static VideoAnalyst Create(Guid analystId, object channelSettings)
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
        private static void Frame(VideoAnalyst analyst, DateTime time, int x, int y)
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

        // The queue counter (053) counts the people of its zone from the motion objects' area against a person's box: a
        // 100-cell object in a 1200-cell map with a person 0.1 x 0.1 (60 % filled) is 13 people. It raises the zone
        // counts (QueueCountEvent, "zone:count;"), the visualiser's data and, over the zone's limit, an alert.
        // 023's common plug-in ("HeatMaps.Common") is loaded by the server's plug-in host beside 019's analyst plug-in,
        // and the heat map events it names are known to the server.
        [Fact]
        public void ServerLoadsTheHeatMapsCommonPlugin()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p.Name == "HeatMaps.Common" && p.Id == new Guid("1C8EF689-8B68-4E60-ADD7-F95F8F55E84D"));
            Assert.Contains(typeof(HeatMaps.Logic.HeatMapDbDumpEvent), host.ExternalEventTypes);
        }

        [Fact]
        public void QueueCounterCountsItsZoneAndAlertsOverTheLimit()
        {
            var settings = QueueCounter.QueueCounterSettings.DefaultSettings();
            settings.DetectionAreas[0].CntMax = 5;
            lock (Raised) Raised.Clear();
            var analyst = Create(new Guid("AFB97843-1E21-432D-92D7-B7A8E271B321"), settings);
            Thread.Sleep(300); // it takes a picture each 250 ms at most
            Frame(analyst, DateTime.UtcNow, 5, 5);
            analyst.Dispose();

            lock (Raised)
            {
                var count = Assert.IsType<QueueCounter.Common.QueueCountEvent>(Raised.Find(e => e.Key is QueueCounter.Common.QueueCountEvent).Key);
                Assert.Equal(13, Assert.Single(count.ZoneDatas).Count);
                var alert = Raised.Find(e => e.Key is QueueCounter.Common.QueueCountAlertEvent);
                Assert.True(alert.Value);
                Assert.Equal(13, ((QueueCounter.Common.QueueCountAlertEvent)alert.Key).CurrentCount);
                var vis = Assert.IsType<QueueCounter.QueueCountVisEvent>(Raised.Find(e => e.Key is QueueCounter.QueueCountVisEvent).Key);
                Assert.Equal(13, Assert.Single(vis.Data).Cnt);
            }
        }

        // The crowd counter (011) counts a zone's people from the motion objects against a person's height from the
        // perspective (here 0.2 of the frame high anywhere: 6 cells): a filled 10x10 object is 100 / 6 people, weighted
        // by how it fills its box (0.5 / (100 / 81)), 6 people. It raises the counts ("zone:count;"), an alert over the
        // zone's maximum and the visualiser's data. It takes a picture each 3 s at most.
        [Fact]
        public void CrowdCounterCountsItsZoneAndAlertsOverTheLimit()
        {
            var settings = CrowdCounter.Common.CrowdCounterSettings.DefaultSettings();
            settings.PerspectiveSettings = new PerspectiveSettings { H1 = 0.2, H2 = 0.2, Y1 = 0.2, Y2 = 0.8 };
            settings.DetectionAreas[0].CntMax = 5;
            lock (Raised) Raised.Clear();
            var analyst = Create(new Guid("65051ABD-6493-4078-A187-628A1E04FCEF"), settings);
            Thread.Sleep(3100);
            Frame(analyst, DateTime.UtcNow, 5, 5);
            analyst.Dispose();

            lock (Raised)
            {
                Assert.Equal("0:6;", Raised.Find(e => e.Key is CrowdCounter.Common.CrowdCountEvent).Key.Comment);
                var alert = Raised.Find(e => e.Key is CrowdCounter.Common.CrowdCountAlertEvent);
                Assert.True(alert.Value);
                Assert.Equal(6, ((CrowdCounter.Common.CrowdCountAlertEvent)alert.Key).ZoneCnt);
                var vis = Assert.IsType<CrowdCounter.Common.CrowdCountVisEvent>(Raised.Find(e => e.Key is CrowdCounter.Common.CrowdCountVisEvent).Key);
                Assert.Equal(6, Assert.Single(vis.Data).Cnt);
            }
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
