using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using PlateRecognition.Common.Settings.LannoNia;
using Xunit;

namespace Backend.Tests
{
    // Issue 43 (part plates8): 091's client plug-in (PlateRecognition.Client.PluginDefinition), loaded by the plug-in host
    // from the library, registers its visualizer, the car catalogue's menu item and the analyst clients of the two plate
    // engines; the clients, created by type name as the host creates them, hand the host copies of a channel's settings.
    // The visualizer, catalogue window and settings editors are WPF (followed through the code).
    public class Plates8Tests
    {
        [Fact]
        public void PlateClientPluginRegistersVisualizerMenuItemAndBothEnginesClients()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var engineIds = new[] { new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9"), new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31") };

            Assert.Equal(engineIds, registry.RTVisualizers.Single(p => p.Key.FullName == "PlateRecognition.Client.Visualizing.CarVisualizer").Value);
            Assert.Equal(engineIds, registry.MenuItems.Single(p => p.Key.FullName == "PlateRecognition.Client.CarDatabase.CarDatabaseToolPanelButton").Value);
            var clients = registry.AnalystClientTypes.Where(t => t.Namespace != null && t.Namespace.StartsWith("PlateRecognition.Client.Configurator")).ToList();
            Assert.Equal(engineIds.OrderBy(id => id), clients.Select(t => t.GUID).OrderBy(id => id));
        }

        private static IVideoAnalystClient CreateClient(string typeName)
        {
            var type = typeof(LannoNiaChannelSettings).Assembly.GetType(typeName, true);
            return (IVideoAnalystClient)Activator.CreateInstance(type, true);
        }

        [Fact]
        public void LannoNiaClientHandsTheHostADeepCopyOfTheChannelsSettings()
        {
            var client = CreateClient("PlateRecognition.Client.Configurator.LannoNiaSettingsEditor.LannoNiaClient");
            var settings = new LannoNiaChannelSettings
            {
                MaxPlateWidth = 0.3,
                MinPlateWidth = 0.1,
                CheckedCountries = new Dictionary<string, List<string>> { { "ru", new List<string> { "ru" } } }
            };

            var copy = (LannoNiaChannelSettings)client.GetChannelSpecificSettingsCopy(settings);
            copy.CheckedCountries["ru"].Add("by");
            copy.MinPlateWidth = 0.2;

            Assert.NotSame(settings, copy);
            Assert.Equal(new[] { "ru" }, settings.CheckedCountries["ru"]);
            Assert.Equal(0.1, settings.MinPlateWidth);
            Assert.Equal(0.3, copy.MaxPlateWidth);
            Assert.Null(client.GetChannelSpecificSettingsCopy(null));
        }

        [Fact]
        public void VitClientHandsTheHostACopyOfTheChannelsSettings()
        {
            var client = CreateClient("PlateRecognition.Client.Configurator.VitSettingsEditor.VitClient");
            var settings = new AutoVPRSPlugin.ChannelSettings { PlateProbabilityMin = 35 };

            var copy = (AutoVPRSPlugin.ChannelSettings)client.GetChannelSpecificSettingsCopy(settings);
            copy.PlateProbabilityMin = 50;

            Assert.Equal(35u, settings.PlateProbabilityMin);
        }
    }
}
