using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Analysis;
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
    }
}
