using System;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // Issue 35, part client7: the plate panel of cameras' built-in plate recognition (017). Its plug-in is loaded by
    // the server's plug-in host. The panel and its list's items are WPF (PresentationCore), which does not run under Mono.
    public class Client7Tests
    {
        [Fact]
        public void PlateVisualizerIsRegisteredForThePlateAnalyst()
        {
            var visualizers = PluginFactory.GetDeviceRegistry().RTVisualizers.ToDictionary(p => p.Key.Name, p => p.Value);

            Assert.Equal(new[] { AnalystGuids.AnalystId2 }, visualizers["PlateRecognitionPlugin2"]);
        }
    }
}
