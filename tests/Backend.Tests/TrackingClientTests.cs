using System;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // Issue 38: 106's client plug-in (TrackingPlugin, id 88320B41), loaded by the server's plug-in host from the
    // library, registers the tracker's analyst client and its visualizer for the tracker's analyst (86C4DA90). Its
    // settings window and visualizer draw with WPF, which does not run under Mono.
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
