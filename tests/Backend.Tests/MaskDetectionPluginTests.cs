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
    // Issue 41: the hard hat (049), mask (079) and shelf fullness (087) common plug-ins, loaded by the server's plug-in host (PluginFactory),
    // register their events; the server's event catalog describes them, and an alert tells what is missing and where.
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
