using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;
using Xunit;
using TrackerSettings = Gardalor.Analysis.TrackerNS.ChannelSettings;

namespace Backend.Tests
{
    // Issue 37: the people counting report (004) reads each chosen channel's counting variant from the configuration
    // (PcVariantHelper, as the report and its Excel exporter call it) through the server's analysts' tool set.
    public class Counting9Tests
    {
        private static readonly Guid AnalystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");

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
    }
}
