using System;
using System.Linq;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 39, part plugs10: 053's queue counter report and 011's crowd counter report, registered by their plug-ins
    // as the server's plug-in host loads them. Their screens are WPF (not run under Mono), so the types are read, not made.
    public class Plugs10Tests
    {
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

        // 019's heat map report (in since part heat10), now registered by 019's heat map plug-in as its other version
        // (HeatMapPlugin.2.cs, left out) registers it, for the heat map analyst.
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
    }
}
