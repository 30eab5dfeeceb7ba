using System;
using System.Linq;
using Gardalor;
using SmokeFireDetectorLogic;
using Tampering.Common;
using Xunit;
using Strings = Localization.Strings;

namespace Backend.Tests
{
    // The tampering plug-in (082's TamperingPlugin), loaded by the server's plug-in host from
    // the library, registers beside its analyst (run in PluginHostTests) its visualiser and its settings client (102's
    // TamperingAnalystClient, whose window edits a TamperingSettingsViewModel). The window and the visualiser draw with
    // WPF, which does not run under Mono.
    public class TamperingPluginTests
    {
        private static readonly Guid AnalystId = new Guid("37EA4B56-949B-4AB7-B8A7-80EB116BF56D");

        [Fact]
        public void TamperingPluginRegistersItsSettingsClientAndVisualiserForTheAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();

            Assert.True(registry.Analysts.ContainsKey(AnalystId));
            var client = registry.AnalystClientTypes.Single(t => t.Name == "TamperingAnalystClient");
            Assert.Equal(AnalystId, client.GUID);
            var visualiser = registry.RTVisualizers.Single(p => p.Key.Name == "TamperingVisualiser");
            Assert.Equal(new[] { AnalystId }, visualiser.Value);
        }

        // The settings window's view model: a detector switched off leaves the others on, and each sensitivity comes
        // back under its own detector (the settings' constructor takes them in another order than the view model
        // lists them).
        [Fact]
        public void SettingsViewModelSwitchesOneDetectorOffAndKeepsEachSensitivityWithItsDetector()
        {
            var viewModel = new TamperingSettingsViewModel(TamperingSettings.GetDefaultSettings());

            viewModel.IsLightering = false;
            viewModel.CoveredCameraSensitivity = TamperingSensitivity.Maximum;
            viewModel.MovedCameraSensitivity = TamperingSensitivity.Low;

            var settings = viewModel.ToSettings();
            Assert.Equal(TamperingType.All & ~TamperingType.Lightering, settings.EnabledDetectors);
            Assert.Equal(TamperingSensitivity.Maximum, settings.CoveredCameraSensitivity);
            Assert.Equal(TamperingSensitivity.Low, settings.MovedCameraSensitivity);
            Assert.Equal(TamperingSensitivity.Medium, settings.LighteringSensitivity);
            Assert.Equal(TamperingSensitivity.Medium, settings.DefocusingSensitivity);
        }
    }
}
