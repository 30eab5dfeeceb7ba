using System;
using System.Windows;
using CommonTools.Algorithms.Tracking;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using HardHatDetection.Common;
using HardHatDetection.Common.Events;
using Localization;
using MaskDetection.Common;
using Xunit;

namespace Backend.Tests
{
    // The mask common plug-in (079), loaded by the server's plug-in host (PluginFactory), registers its events; the
    // server's event catalog describes them.
    public class MaskDetectionPluginTests
    {
        [Fact]
        public void MaskAlertIsRegisteredWithTheServersEvents()
        {
            var types = PluginFactory.GetDeviceRegistry().ExternalEventTypes;
            Assert.Contains(typeof(MaskDetectionAlertEvent), types);
            Assert.Contains(typeof(MaskDetectionVisualizationEvent), types);
            var description = EventCatalog.GetReadOnlyECD().EventDescriptions[typeof(MaskDetectionAlertEvent).GUID];
            Assert.Equal(EventSaveMode.SnapshotMarker | EventSaveMode.AutocreatedAlert, description.SaveMode);
        }
    }
}
