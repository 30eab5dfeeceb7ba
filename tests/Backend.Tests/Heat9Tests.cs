using System;
using System.Linq;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 39, part heat9: the heat map client plug-in (037, "HeatMaps.Client"), picked up by the server's plug-in host
    // from the library beside 019's analyst plug-in. Its Initialize registers its analyst client, 019's visualizer
    // (WPF-typed fields: under Mono the host logs it "not initialized") and 019's field-of-view picture provider; so
    // the client is taken from the plug-in's assembly by its name, as the host registers it, and no WPF type is read.
    public class Heat9Tests
    {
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
    }
}
