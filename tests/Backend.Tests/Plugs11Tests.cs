using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 39, part plugs11: 009's queue counter report (the client generation's report, analyst client 35FC4843),
    // registered by 009's client plug-in as the server's plug-in host loads it. Its screens are WPF (not run under Mono),
    // so the report type is read, not made.
    public class Plugs11Tests
    {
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
    }
}
