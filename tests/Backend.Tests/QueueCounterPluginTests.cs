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
using Gardalor.Rest.Exceptions;
using QueueCounter.Common;
using Xunit;

namespace Backend.Tests
{
    // The queue counter: its REST settings (045 `PluginSettingsConverter`, its DTOs and validator) with the JSON
    // converter the server hands its plug-ins and REST resources (078 `NewtonsoftJsonConverter`); its client plug-in
    // (009) and settings screen; its reports (053's, and 009's client report for analyst client 35FC4843), registered
    // as the server's plug-in host loads the plug-ins (their screens are WPF, which does not run under Mono, so the
    // types are read, not made); and its analyst, loaded by the server's plug-in host (PluginFactory), made and
    // initialized as a channel's analyser makes it, on pictures with the motion the server's detector found.
    public class QueueCounterPluginTests
    {
        private static PluginSettingsConverter NewConverter()
        {
            var type = typeof(PluginSettingsConverter).Assembly.GetType("NewtonsoftJsonConverter");
            return new PluginSettingsConverter((IJsonConverter)Activator.CreateInstance(type, true));
        }

        private static QueueDetectionZone Zone(string name, int maxAllowed)
        {
            return new QueueDetectionZone(Guid.NewGuid(), new GUISDK.ZonePolygon(Guid.NewGuid(), name, new[] { new System.Windows.Point(0.25, 0.5), new System.Windows.Point(0.75, 1) }), SmoothingMode.Interval10Sec, Sensitivity.Medium,
                maxAllowed, true);
        }

        private static PluginSettings Settings(params QueueDetectionZone[] zones)
        {
            return new PluginSettings { channelSpecificSettings = new ChannelSpecificSettings(zones.ToList()) };
        }

        // The zones written to the REST JSON come back from it as they were (contour, smoothing, sensitivity, alert); a
        // JSON without zones keeps the current ones.
        [Fact]
        public void RestSettingsCarryTheZonesBothWays()
        {
            var converter = NewConverter();
            var zone = Zone("Kassa 1", 7);
            var json = converter.Serialize(Settings(zone));

            var read = (ChannelSpecificSettings)converter.Deserialize(json, Settings(Zone("Other", 3))).channelSpecificSettings;
            var back = Assert.Single(read.DetectionZones);
            Assert.Equal(zone.Id, back.Id);
            Assert.Equal("Kassa 1", back.Name);
            Assert.Equal(7, back.MaxAllowedCount);
            Assert.Equal(zone.SmoothingMode, back.SmoothingMode);
            Assert.Equal(zone.Sensitivity, back.Sensitivity);
            Assert.True(back.ShouldAlertOnMaxCount);
            Assert.Equal(zone.Contour.Id, back.Contour.Id);
            Assert.Equal(zone.Contour.Points, back.Contour.Points);

            var current = Settings(Zone("Desk", 2));
            var kept = (ChannelSpecificSettings)converter.Deserialize("{}", current).channelSpecificSettings;
            Assert.Equal(((ChannelSpecificSettings)current.channelSpecificSettings).DetectionZones[0].Id, Assert.Single(kept.DetectionZones).Id);
        }

        // The validator refuses 0 or 7 zones, a name over 10 letters and an allowed count out of 1..99.
        [Fact]
        public void RestSettingsRefuseZonesOutOfTheirRules()
        {
            var converter = NewConverter();
            var current = Settings(Zone("Desk", 2));
            Func<PluginSettings, string> json = s => converter.Serialize(s);

            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Enumerable.Range(1, 7).Select(i => Zone("Z" + i, 5)).ToArray())), current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize("{\"ChannelSettings\":{\"DetectionZones\":[]}}", current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Zone("Entrance 12", 5))), current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Zone("Desk", 0))), current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Zone("Desk", 100))), current));
            Assert.Equal(6, ((ChannelSpecificSettings)converter.Deserialize(json(Settings(Enumerable.Range(1, 6).Select(i => Zone("Z" + i, 99)).ToArray())), current)
                .channelSpecificSettings).DetectionZones.Count);
        }

        // The queue counter's client (009) names the zones of its settings to the client by their ids and names.
        [Fact]
        public void QueueCounterClientPluginRegistersItsClientWhichNamesTheSettingsZones()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var type = registry.AnalystClientTypes.Single(t => t.FullName == "VideoAnalystClient");
            Assert.Equal(new Guid("35FC4843-AE5F-4954-8C38-B899224ED576"), type.GUID);
            Assert.Equal(new[] { type.GUID }, registry.RTVisualizers.Single(p => p.Key.FullName == "RealTimeVisualiser").Value);
            var client = (Gardalor.Analysis.IVideoAnalystClient)Activator.CreateInstance(type, true);
            var settings = QueueCounter.Common.ChannelSpecificSettings.GetDefaultSettings();
            var zone = Assert.Single(client.GetZones(settings));
            Assert.Equal(settings.DetectionZones[0].Id, zone.Id);
            Assert.Equal(settings.DetectionZones[0].Name, zone.Name);
        }

        // The queue counter's settings screen (009): a zone added in the zone editor takes the last zone's smoothing,
        // sensitivity and alert settings; a zone deleted in the editor (by its contour's id) leaves the settings.
        [Fact]
        public void QueueCounterSettingsScreenAddsZonesLikeTheLastAndRemovesThemByTheirContour()
        {
            var type = PluginFactory.GetDeviceRegistry().AnalystClientTypes.Single(t => t.FullName == "VideoAnalystClient").Assembly.GetType("QueueCounterViewModel");
            var settings = QueueCounter.Common.ChannelSpecificSettings.GetDefaultSettings();
            var first = settings.DetectionZones[0];
            var viewModel = Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null,
                new object[] { settings, Guid.NewGuid(), null }, null);
            Func<QueueCounter.Common.ChannelSpecificSettings> build = () => (QueueCounter.Common.ChannelSpecificSettings)type.GetMethod("BuildChannelSettings").Invoke(viewModel, null);

            var contour = new GUISDK.ZonePolygon("Zone 2");
            type.GetMethod("OnAddNewZoneAction").Invoke(viewModel, new object[] { contour });
            var added = build().DetectionZones.Single(z => z.Contour == contour);
            Assert.Equal(first.Sensitivity, added.Sensitivity);
            Assert.Equal(first.SmoothingMode, added.SmoothingMode);
            Assert.NotEqual(first.Id, added.Id);

            type.GetMethod("RemoveZoneById").Invoke(viewModel, new object[] { contour.Id });
            Assert.Equal(first.Id, Assert.Single(build().DetectionZones).Id);
        }

        [Fact]
        public void QueueCounterPluginRegistersItsReportForTheQueueCounterAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var analyst = new Guid("AFB97843-1E21-432D-92D7-B7A8E271B321");

            Assert.True(registry.Analysts.ContainsKey(analyst));
            var report = Assert.Single(registry.ReportTypes, t => t.FullName == "QueueCounter.GUI.Report.QueueCounterReport");
            var attached = report.GetCustomAttributes(typeof(Gardalor.GUI.Reports.ReportPluginAttribute), false)
                .Cast<Gardalor.GUI.Reports.ReportPluginAttribute>().Single();
            Assert.Equal(analyst, attached.PluginId);
        }

        private const string QueueClientId = "35FC4843-AE5F-4954-8C38-B899224ED576";

        [Fact]
        public void QueueCounterClientPluginRegistersItsReportForItsAnalystClient()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var client = registry.AnalystClientTypes.Single(t => t.FullName == "VideoAnalystClient");
            Assert.Equal(new Guid(QueueClientId), client.GUID);

            var report = Assert.Single(registry.ReportTypes, t => t.FullName == "QueueCounter.Client.GUI.Report.QueueCounterReport");
            var attached = report.GetCustomAttributes(typeof(Gardalor.GUI.Reports.ReportAttachToPluginAttribute), false)
                .Cast<Gardalor.GUI.Reports.ReportAttachToPluginAttribute>().Single();
            Assert.Equal(client.GUID, attached.PluginId);
        }

        // The report reads each QueueCountEvent's comment ("zone:count;...") for the zones checked in its tree (a zone's
        // number is its ChannelDescription's third value): unchecked zones, negative counts and malformed entries are
        // skipped, the first count of a zone wins.
        [Fact]
        public void ReportReadsTheCheckedZonesCountsFromTheEventComment()
        {
            var channel = Guid.NewGuid();
            var zones = new List<ChannelDescription> { new ChannelDescription("Desk 1", channel, 0), new ChannelDescription("Desk 2", channel, 2) };
            var parse = typeof(ChannelDescription).Assembly.GetType("QueueReportHelpers").GetMethod("ParseQueueCounts");

            var counts = (Dictionary<int, int>)parse.Invoke(null, new object[] { "0:3;1:4;2:-1;0:7;x;a:2", zones });

            Assert.Equal(new Dictionary<int, int> { { 0, 3 } }, counts);
            counts = (Dictionary<int, int>)parse.Invoke(null, new object[] { "2:5/1;0:0", zones });
            Assert.Equal(new Dictionary<int, int> { { 2, 5 }, { 0, 0 } }, counts);
        }

        // The queue counter (053) counts the people of its zone from the motion objects' area against a person's box: a
        // 100-cell object in a 1200-cell map with a person 0.1 x 0.1 (60 % filled) is 13 people. It raises the zone
        // counts (QueueCountEvent, "zone:count;"), the visualiser's data and, over the zone's limit, an alert.
        [Fact]
        public void QueueCounterCountsItsZoneAndAlertsOverTheLimit()
        {
            var settings = QueueCounter.QueueCounterSettings.DefaultSettings();
            settings.DetectionAreas[0].CntMax = 5;
            lock (HeatMapsPluginTests.Raised) HeatMapsPluginTests.Raised.Clear();
            var analyst = HeatMapsPluginTests.Create(new Guid("AFB97843-1E21-432D-92D7-B7A8E271B321"), settings);
            Thread.Sleep(300); // it takes a picture each 250 ms at most
            HeatMapsPluginTests.Frame(analyst, DateTime.UtcNow, 5, 5);
            analyst.Dispose();

            lock (HeatMapsPluginTests.Raised)
            {
                var count = Assert.IsType<QueueCounter.Common.QueueCountEvent>(HeatMapsPluginTests.Raised.Find(e => e.Key is QueueCounter.Common.QueueCountEvent).Key);
                Assert.Equal(13, Assert.Single(count.ZoneDatas).Count);
                var alert = HeatMapsPluginTests.Raised.Find(e => e.Key is QueueCounter.Common.QueueCountAlertEvent);
                Assert.True(alert.Value);
                Assert.Equal(13, ((QueueCounter.Common.QueueCountAlertEvent)alert.Key).CurrentCount);
                var vis = Assert.IsType<QueueCounter.QueueCountVisEvent>(HeatMapsPluginTests.Raised.Find(e => e.Key is QueueCounter.QueueCountVisEvent).Key);
                Assert.Equal(13, Assert.Single(vis.Data).Cnt);
            }
        }
    }
}
