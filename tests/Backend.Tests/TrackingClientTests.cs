using System;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // Issue 38: the client plug-ins of tracking (106's TrackingPlugin, id 88320B41) and interactive search (027's
    // InteractiveSearchClientPlugin), loaded by the server's plug-in host from the library, register their analyst
    // clients and visualizers. Their settings windows and visualizers draw with WPF, which does not run under Mono.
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
