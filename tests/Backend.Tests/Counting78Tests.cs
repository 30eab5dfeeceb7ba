using System;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using Xunit;

namespace Backend.Tests
{
    public class Counting78Tests
    {
        [Fact]
        public void TwoDimensionalClientPluginRegistersItsClientAndVisualiser()
        {
            var analystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Contains(registry.RTVisualizers, p => p.Key.Name == "PeopleCountingVisualizer" && p.Value.SequenceEqual(new[] { analystId }));
            // Mono cannot load the client's WPF fields (its settings window), so the type is read, not made.
            var clientType = registry.AnalystClientTypes.Single(t => t.Name == "PeopleCountingAnalystClient" && t.GUID == analystId);
            Assert.Contains(typeof(IVideoAnalystClient), clientType.GetInterfaces());
            Assert.Contains(typeof(IPeopleCountingClient), clientType.GetInterfaces());
        }
    }
}
