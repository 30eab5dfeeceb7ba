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
    }
}
