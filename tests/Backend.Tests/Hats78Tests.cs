using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActivityMonitoring.Common;
using Gardalor.Analysis;
using Gardalor;
using ShelfFullness.Common;
using Xunit;
using Point = System.Windows.Point;

namespace Backend.Tests
{
    // Issue 41, part hats7: the shelf editor's check of its zones before they are saved (028's ShelfImageValidator over
    // ShelfZone and ZoneGeometryChecker): one message a failed check, naming its zones; a zone failing one check is not
    // tried by the later ones.
    public class Hats78Tests
    {
        private static ShelfZone Zone(string name, bool withPicture, params Point[] points)
        {
            var polygon = new GUISDK.ZonePolygon(name) { Points = points.ToList() };
            var picture = withPicture ? new ImageData(4, 4, new byte[48], DateTime.MinValue, 24, 12) : null;
            return new ShelfZone(polygon, default(Threshold), CheckInterval.CheckInterval5Sec, picture,
                new System.Drawing.Size(1000, 1000));
        }

        private static Point[] Square(double from, double to) =>
            new[] { new Point(from, from), new Point(to, from), new Point(to, to), new Point(from, to) };

        [Fact]
        public void ShelfValidatorNamesEachZoneUnderItsFirstFailedCheck()
        {
            var noPicture = Zone("Zone1", false, Square(0.1, 0.5));
            var tooSmall = Zone("Zone2", true, Square(0.1, 0.15));
            var moved = Zone("Zone3", true, Square(0.1, 0.5));
            var good = Zone("Zone4", true, Square(0.2, 0.6));
            var shelves = new List<ShelfZone> { noPicture, tooSmall, moved, good };
            var scaled = new List<Point[]> { Square(0.1, 0.5), Square(0.1, 0.15), Square(0.1, 0.52), Square(0.2, 0.6) };

            Assert.False(new ShelfImageValidator(shelves, scaled).TryValidate(out var message));
            // Each failed zone named once, under the checks in their order: picture missing, too small, moved.
            foreach (var name in new[] { "Zone1", "Zone2", "Zone3" })
                Assert.Single(message.Split(' ', ',', '\n', '\r').Where(word => word == name));
            Assert.True(message.IndexOf("Zone1") < message.IndexOf("Zone2") && message.IndexOf("Zone2") < message.IndexOf("Zone3"));
            Assert.DoesNotContain("Zone4", message);

            Assert.True(new ShelfImageValidator(new List<ShelfZone> { good }, new List<Point[]> { Square(0.2, 0.6) })
                .TryValidate(out message));
            Assert.Equal(string.Empty, message);
        }

        // 086's client plug-in of the activity monitoring analyst, initialized by the server's plug-in host: its analyst
        // client (the settings editor's side) copies a channel's settings with new zone ids and names their zones.
        [Fact]
        public void ActivityMonitoringClientCopiesSettingsWithNewZoneIds()
        {
            var host = new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "hats7-log-" + Guid.NewGuid().ToString("N")), "Cameras"));
            new ActivityMonitoringClientPlugin().Initialize(host);
            var analystId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");
            var client = (IVideoAnalystClient)Activator.CreateInstance(host.AnalystClientTypes.Single(t => t.GUID == analystId));
            Assert.Contains(host.RTVisualizers, v => v.Value.Contains(analystId));

            var settings = ActivityMonitoringSettings.DefaultSettings();
            var copy = (ActivityMonitoringSettings)client.GetChannelSpecificSettingsCopy(settings);
            Assert.Equal(settings.MonitoringZones.Count, copy.MonitoringZones.Count);
            Assert.NotEqual(settings.MonitoringZones[0].Id, copy.MonitoringZones[0].Id);
            Assert.Equal(copy.MonitoringZones.Select(z => z.Id), client.GetZones(copy).Select(z => z.Id));
        }
    }
}
