using System;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // The visualizers of cameras' built-in analytics (017), plug-ins the server's plug-in host loads from its library,
    // each registered for the analyst whose events it draws (the id that analyst's description reports), and the plate
    // panel of cameras' built-in plate recognition (017), registered for the plate analyst. The visualizers and the
    // panel draw with WPF (PresentationCore), which does not run under Mono.
    public class CameraAnalystVisualizersTests
    {
        [Fact]
        public void EachVisualizerIsRegisteredForItsCameraAnalyst()
        {
            var visualizers = PluginFactory.GetDeviceRegistry().RTVisualizers.ToDictionary(p => p.Key.Name, p => p.Value);

            Assert.Equal(new[] { AnalystGuids.AnalystId1 }, visualizers["LineCrossingVisualiser2"]);
            Assert.Equal(new[] { AnalystGuids.ThermalAlarmAnalystId }, visualizers["Visualizer"]);
            Assert.Equal(new[] { AnalystGuids.TrackingMetadataAnalystId }, visualizers["TrackingVisualizerPlugin"]);
            Assert.Equal(new[] { AnalystGuids.AnalystId3 }, visualizers["AreaMonitoringVisualizer"]);
            Assert.Equal(new[] { AnalystGuids.AnalystId8 }, visualizers["PeopleCountingPluginVisualizer"]);
            Assert.True(visualizers.ContainsKey("InformationStringsVisualiser"));
            Assert.True(visualizers.ContainsKey("AreaPeopleCountingPluginVisualizer"));
        }

        [Fact]
        public void PlateVisualizerIsRegisteredForThePlateAnalyst()
        {
            var visualizers = PluginFactory.GetDeviceRegistry().RTVisualizers.ToDictionary(p => p.Key.Name, p => p.Value);

            Assert.Equal(new[] { AnalystGuids.AnalystId2 }, visualizers["PlateRecognitionPlugin2"]);
        }
    }
}
