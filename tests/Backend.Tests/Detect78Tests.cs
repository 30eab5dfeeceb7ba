using System;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // Issue 40 (part detect7): the client plug-ins of motion blur (046's MotionBlurPlugin) and smoke and fire (103's
    // SmokeFireDetectorClientPlugin), loaded by the server's plug-in host from the library, register their analyst
    // clients and visualizers for their analysts. Their settings windows and visualizers draw with WPF, which does not
    // run under Mono.
    public class Detect78Tests
    {
        [Fact]
        public void MotionBlurClientPluginRegistersItsAnalystClientAndVisualizer()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.Name == "MotionBlurAnalystClient");
            Assert.Equal(new Guid("9B4CFCBB-8144-4F27-865D-D5DFAA8C44F9"), client.GUID);
            var visualizer = registry.RTVisualizers.Single(p => p.Key.Name == "MotionBlurVisualizer");
            Assert.Equal(new[] { client.GUID }, visualizer.Value);
        }

        [Fact]
        public void SmokeFireClientPluginRegistersFireAndSmokeVisualizersForTheSmokeFireAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.Name == "SmokeFireDetectorAnalystClient");
            Assert.Equal(new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220"), client.GUID);
            foreach (var name in new[] { "FireVisualiser", "SmokeVisualiser" })
                Assert.Equal(new[] { client.GUID }, registry.RTVisualizers.Single(p => p.Key.Name == name).Value);
        }
    }
}
