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
    public class DetectionEventPluginTests
    {
        private sealed class Zones : IToStringConverter
        {
            public bool TryConvertToEventName(Guid eventId, out string eventName) { eventName = null; return false; }
            public bool TryConvertToChannelName(Guid channelId, out string channelName) { channelName = null; return false; }
            public bool TryConvertToVideoAnalystZoneNameWithPredifiendChannelId(Guid zoneId, out string zoneName)
            {
                zoneName = "Gate";
                return zoneId != Guid.Empty;
            }
        }

        [Fact]
        public void HardHatAlertIsRegisteredAndNamesTheViolationAndTheZone()
        {
            Assert.Contains(typeof(HardHatDetectionAlertEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);
            var description = EventCatalog.GetReadOnlyECD().EventDescriptions[typeof(HardHatDetectionAlertEvent).GUID];
            Assert.Equal(EventSaveMode.RawEvent, description.SaveMode);

            var alert = new HardHatDetectionAlertEvent(new Rect(0.1, 0.1, 0.2, 0.5), Guid.NewGuid(), AlertZoneType.MovingInZone, ViolationType.NoSafetyVest);
            var text = alert.GetDescription(new Zones()).ToString();
            Assert.StartsWith(LocalizationManager.Instance.Translate("Plugins.HardHatDetection.NoSafetyVest") + ". ", text);
            Assert.EndsWith(": \"Gate\"", text);
            Assert.EndsWith(": \"" + Localization.Strings.UnifiedLog.UnfindedZoneName + "\"",
                new HardHatDetectionAlertEvent(new Rect(), Guid.Empty, AlertZoneType.MovingInZone, ViolationType.NoHardHat).GetDescription(new Zones()).ToString());
        }

        [Fact]
        public void MaskAlertIsRegisteredWithTheServersEvents()
        {
            var types = PluginFactory.GetDeviceRegistry().ExternalEventTypes;
            Assert.Contains(typeof(MaskDetectionAlertEvent), types);
            Assert.Contains(typeof(MaskDetectionVisualizationEvent), types);
            var description = EventCatalog.GetReadOnlyECD().EventDescriptions[typeof(MaskDetectionAlertEvent).GUID];
            Assert.Equal(EventSaveMode.SnapshotMarker | EventSaveMode.AutocreatedAlert, description.SaveMode);
        }

        // The shelf fullness common plug-in (087): its alert, an event or alarm, tells which shelf is empty and how full.
        [Fact]
        public void ShelfAlertIsRegisteredAndNamesTheShelfAndItsFullness()
        {
            Assert.Contains(typeof(ShelfFullness.Common.Events.ShelfStateEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);
            var description = EventCatalog.GetReadOnlyECD().EventDescriptions[typeof(ShelfFullness.Common.Events.ShelfAlertEvent).GUID];
            Assert.Equal(EventSaveMode.EventOrAlarm, description.SaveMode);
            var text = new ShelfFullness.Common.Events.ShelfAlertEvent(Guid.NewGuid(), "Milk", 12, DateTime.UtcNow).GetDescription(new Zones()).ToString();
            Assert.Equal(Localization.Strings.Plugins.ShelfFullness.ShelfIsEmpty + ": Milk. " + Localization.Strings.Plugins.ShelfFullness.Fullness + ": 12%", text);
        }
    }
}
