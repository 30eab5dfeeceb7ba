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
    // The crowd counter analyst (011) and its client plug-in (112), loaded by the server's plug-in host from the
    // library: the client plug-in registers the analyst client, its visualizer and 011's report (their windows and
    // visualizers draw with WPF, which does not run under Mono, so those types are read, not made); the analyst is made
    // and initialized as a channel's analyser makes it (HeatMapsPluginTests' helpers), on pictures with the motion the
    // server's detector found.
    public class CrowdCounterPluginTests
    {
        [Fact]
        public void CrowdCounterClientPluginRegistersItsClientAndVisualizerForTheCrowdCounterAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.FullName == "PluginClient");
            Assert.Equal(new Guid("65051ABD-6493-4078-A187-628A1E04FCEF"), client.GUID);
            var visualizer = registry.RTVisualizers.Single(p => p.Key.FullName == "CrowdCounter.Client.CrowdCountVisualizer");
            Assert.Equal(new[] { client.GUID }, visualizer.Value);
        }

        // 011's crowd counter report, registered by the crowd counter's client plug-in (112) for its analyst client.
        [Fact]
        public void CrowdCounterClientPluginRegistersItsReportForTheCrowdCounter()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var client = registry.AnalystClientTypes.Single(t => t.FullName == "PluginClient");

            var report = Assert.Single(registry.ReportTypes, t => t.FullName == "CrowdCounter.GUI.Report.CrowdCounterReport");
            var attached = report.GetCustomAttributes(typeof(Gardalor.GUI.Reports.ReportPluginAttribute), false)
                .Cast<Gardalor.GUI.Reports.ReportPluginAttribute>().Single();
            Assert.Equal(client.GUID, attached.PluginId);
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
            lock (HeatMapsPluginTests.Raised) HeatMapsPluginTests.Raised.Clear();
            var analyst = HeatMapsPluginTests.Create(new Guid("65051ABD-6493-4078-A187-628A1E04FCEF"), settings);
            Thread.Sleep(3100);
            HeatMapsPluginTests.Frame(analyst, DateTime.UtcNow, 5, 5);
            analyst.Dispose();

            lock (HeatMapsPluginTests.Raised)
            {
                Assert.Equal("0:6;", HeatMapsPluginTests.Raised.Find(e => e.Key is CrowdCounter.Common.CrowdCountEvent).Key.Comment);
                var alert = HeatMapsPluginTests.Raised.Find(e => e.Key is CrowdCounter.Common.CrowdCountAlertEvent);
                Assert.True(alert.Value);
                Assert.Equal(6, ((CrowdCounter.Common.CrowdCountAlertEvent)alert.Key).ZoneCnt);
                var vis = Assert.IsType<CrowdCounter.Common.CrowdCountVisEvent>(HeatMapsPluginTests.Raised.Find(e => e.Key is CrowdCounter.Common.CrowdCountVisEvent).Key);
                Assert.Equal(6, Assert.Single(vis.Data).Cnt);
            }
        }

        // Settings imported from outside as JSON come back as the analyst's settings: a zone's bounds are its min and
        // max corners, so the detection area spans from the one to the other.
        [Fact]
        public void CrowdCounterImportedSettingsSpanEachZoneFromItsMinToItsMaxCorner()
        {
            var analyst = (CrowdCounterAnalyst)PluginFactory.GetDeviceRegistry().CreateAnalyst(new Guid("65051ABD-6493-4078-A187-628A1E04FCEF"));
            var json = "{\"Zones\":[{\"Name\":\"Entrance\",\"Bounds\":{\"MinX\":0.25,\"MinY\":0.5,\"MaxX\":0.75,\"MaxY\":1.0},\"CntMed\":3,\"CntMax\":5}]}";

            var bytes = analyst.ExportSettings(json);
            var settings = (CrowdCounter.Common.CrowdCounterSettings)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter()
                .Deserialize(new System.IO.MemoryStream(bytes));

            var zone = Assert.Single(settings.DetectionAreas).Zone;
            Assert.Equal(new System.Windows.Rect(0.25, 0.5, 0.5, 0.5), zone);
        }
    }
}
