using System;
using System.Linq;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 39, part heat7: the client plug-ins of the crowd counter (112) and the queue counter (009), loaded by the
    // server's plug-in host from the library, register their analyst clients and visualizers. Their settings windows
    // and visualizers draw with WPF, which does not run under Mono.
    public class Heat7Tests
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
    }
}
