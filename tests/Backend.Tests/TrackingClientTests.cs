using System;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // The tracking client plug-in (106's TrackingPlugin, id 88320B41), loaded by the server's plug-in host from the
    // library, registers its analyst client and visualizer. Its settings window and visualizer draw with WPF, which does
    // not run under Mono.
    public class TrackingClientTests
    {
        [Fact]
        public void TrackingClientPluginRegistersItsAnalystClientAndVisualizer()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            Assert.Contains(registry.AnalystClientTypes, t => t.Name == "TrackingAnalystClient");
            var visualizer = registry.RTVisualizers.Single(p => p.Key.Name == "TrackerVisualizer");
            Assert.Equal(new[] { new Guid("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0") }, visualizer.Value);
        }
    }
}
