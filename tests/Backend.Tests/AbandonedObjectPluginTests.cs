using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AbandonedObjectDetection;
using AbandonedObjectDetection.GUI.MVVM;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The abandoned object analyst (EDF48EE0-...). Its client plug-ins (100's AbandonedObjectClientPlugin, 511C5456-...21,
    // and the detector's client plug-in), loaded by the plug-in host from the library, register their analyst client and
    // visualiser; its settings view model is driven directly (its settings window and visualiser draw with WPF, which does
    // not run under Mono). The detector's plug-in, loaded by the server's plug-in host (PluginFactory), is run by a
    // channel's analyser (wired as ServerHost.InitOneChannel wires one with the server's motion detector) on decoded
    // pictures made here.
    public class AbandonedObjectPluginTests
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

        // The abandoned object analyst (061, its detector library aod64's stand-in) with its default settings (one zone,
        // the whole frame; an alert after 1:30): a box left in the learned scene stands for 90 s of the frames' time and
        // raises the alert for the default zone with the box's place; once taken away, the object's deletion follows.
        [Fact]
        public void AbandonedObjectLeftInTheSceneRaisesTheAlertAndItsRemovalTheDeletion()
        {
            var analystId = new Guid("EDF48EE0-55B0-75C0-93A0-98E739AA6124");
            var start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            using (var channel = new SmokeFireDetectorPluginTests.AnalysedChannel(analystId))
            {
                channel.Frame(SmokeFireDetectorPluginTests.Scene(), start);
                for (int i = 1; i <= 14; i++)
                    channel.Frame(SmokeFireDetectorPluginTests.Scene(20, 16, 12, 12), start.AddSeconds(10 * i));
                var alert = channel.Next<Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectAlertEvent>();
                Assert.NotNull(alert);
                Assert.Equal(analystId, Assert.IsType<ExternalEventInitiator>(alert.EventInitiator).ExternalPluginId);
                var raised = (Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectAlertEvent)alert.RawEvent;
                Assert.Equal(20.0 / SmokeFireDetectorPluginTests.Width, raised.Rect.X, 1);
                Assert.Equal(16.0 / SmokeFireDetectorPluginTests.Height, raised.Rect.Y, 1);

                for (int i = 15; i <= 17; i++)
                    channel.Frame(SmokeFireDetectorPluginTests.Scene(), start.AddSeconds(10 * i));
                var deleted = channel.Next<Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectDeleteEvent>();
                Assert.NotNull(deleted);
                Assert.Equal(raised.AlertId, ((Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectDeleteEvent)deleted.RawEvent).AbanObjId);
            }
        }
    }
}
