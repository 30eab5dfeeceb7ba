using System;
using System.Collections.Generic;
using Gardalor.Analysis;
using PlateRecognition.Common.Settings.LannoNia;
using Xunit;

namespace Backend.Tests
{
    // Issue 43 (part plates8): 091's analyst clients of the two plate engines (LannoNiaClient, VitClient), created by
    // their type name as the client's plug-in host creates registered analyst clients. Their settings editors are WPF
    // windows (followed through the code); what runs here is the copy of a channel's settings they hand the host.
    public class Plates8Tests
    {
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
