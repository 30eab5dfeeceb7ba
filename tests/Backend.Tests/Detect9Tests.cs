using System;
using System.Linq;
using AbandonedObjectDetection;
using AbandonedObjectDetection.GUI.MVVM;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 40 (part detect9): 100's abandoned object client plug-in (AbandonedObjectClientPlugin, 511C5456-...21),
    // loaded by the plug-in host from the library, registers its analyst client and visualiser for the abandoned object
    // analyst (EDF48EE0-...). Its settings window and visualiser draw with WPF, which does not run under Mono.
    public class Detect9Tests
    {
        [Fact]
        public void AbandonedObjectClientPluginRegistersItsAnalystClientAndVisualiserForTheAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.Name == "AbandonedObjectAnalystClient");
            Assert.Equal(new Guid("EDF48EE0-55B0-75C0-93A0-98E739AA6124"), client.GUID);
            var visualiser = registry.RTVisualizers.Single(p => p.Key.Name == "AbandonedObjectVisualiser");
            Assert.Equal(new[] { client.GUID }, visualiser.Value);
        }

        [Fact]
        public void AbandonedObjectDetectorClientPluginRegistersItsSettingsClientAndVisualiserForTheAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            var client = registry.AnalystClientTypes.Single(t => t.Name == "AbandonedObjectDetectorClient");
            Assert.Equal(new Guid("EDF48EE0-55B0-75C0-93A0-98E739AA6124"), client.GUID);
            var visualiser = registry.RTVisualizers.Single(p => p.Key.Name == "AbandonedObjectDetectorVisualiser");
            Assert.Equal(new[] { client.GUID }, visualiser.Value);
        }

        [Fact]
        public void SettingsViewModelWritesTheWarningModeAndTheClampedObjectSizeIntoTheSelectedZone()
        {
            // 100's settings view model over its zone model (AnalystSettingsViewModel2) and 084's settings.
            var settings = AnalystSettings.DefaultSettings();
            var viewModel = new AnalystSettingsViewModel();
            viewModel.LoadSettings(settings);

            viewModel.WarningMode = true;
            viewModel.MinSetterSet = new System.Windows.Size(0.0001, 0.0001);

            var zone = settings.ZonesWithSettings[0].ZoneSettings;
            Assert.Equal(ZoneAnalystMode.WithWarning, zone.ZoneAnalystMode);
            Assert.True(zone.MinObjectWidthKoef > 0.0001);
            Assert.Equal(zone.MinObjectWidthKoef, viewModel.MinSetterSet.Width);
            Assert.Same(settings, viewModel.GetSettings());
        }
    }
}
