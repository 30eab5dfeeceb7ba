using System;
using System.Linq;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 42 (part face10): 111's client plug-in (FaceRecognition.Client.PluginDefinition), loaded by the plug-in host
    // from the library, registers the face panel's visualizer and the two face database buttons for the three face
    // analysts, and the analysts' three clients. The visualizer, its panel and the database windows are WPF (followed
    // through the code).
    public class Face10Tests
    {
        [Fact]
        public void FaceClientPluginRegistersVisualizerMenuItemsAndTheThreeAnalystsClients()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var analystIds = new[]
            {
                new Guid("74C3C7B3-21CC-440D-9AE4-8A041EADC240"), new Guid("F5F3730A-715B-402D-A660-EAAE2832A613"),
                new Guid("BB3B38A2-22D4-41B1-A577-32F2CF109F2B")
            };

            Assert.Contains(registry.Plugins, p => p.Id == new Guid("3DE8200E-69EA-44A4-999E-8AF56770670A"));
            Assert.Equal(analystIds, registry.RTVisualizers.Single(p => p.Key.FullName == "FaceRecognition.Client.Visualizing.FaceVisualizer").Value);
            var buttons = registry.MenuItems.Where(p => p.Key.Namespace == "FaceRecognition.Client.FaceDatabase").ToList();
            Assert.Equal(new[] { "CompleteFaceDatabaseToolPanelButton", "LightFaceDatabaseToolPanelButton" }, buttons.Select(p => p.Key.Name).OrderBy(n => n));
            Assert.All(buttons, p => Assert.Equal(analystIds, p.Value));
            var clients = registry.AnalystClientTypes.Where(t => t.Namespace != null && t.Namespace.StartsWith("FaceRecognition.Client.Configurator")).ToList();
            Assert.Equal(analystIds.OrderBy(id => id), clients.Select(t => t.GUID).OrderBy(id => id));
        }
    }
}
