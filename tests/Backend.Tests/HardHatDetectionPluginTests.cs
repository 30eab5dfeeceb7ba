using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using CommonTools.Algorithms.Tracking;
using GUISDK;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using HardHatDetection.Common;
using HardHatDetection.Common.Events;
using HardHatDetection.Common.TrajectoryStates;
using Localization;
using MaskDetection.Common;
using Xunit;
using Point = System.Windows.Point;

namespace Backend.Tests
{
    // The hard hat plug-ins, loaded by the server's plug-in host (PluginFactory). The common plug-in (049) registers
    // its events: the server's event catalog describes them, and an alert tells what is missing and where; its
    // visualisation event carries each track's safety gear state and the alert zones to the client's HardHatVisualizer
    // (042), through the server's serializer and back by the safe reader, which takes only marked types. 042's client
    // plug-in (BEC05C55) registers its analyst client (the settings editor's side of the server analyst AC4507D5) and
    // its visualiser for that analyst's channels (WPF: named, not made); the client edits a deep copy of a channel's
    // settings and names each alert zone as a zone or a line.
    public class HardHatDetectionPluginTests
    {
        internal sealed class Zones : IToStringConverter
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
        public void HardHatClientPluginRegistersItsAnalystClientAndVisualiser()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var analystId = new Guid("AC4507D5-3F91-43B2-BD43-7832E7A984AD");
            var clientType = registry.AnalystClientTypes.Single(t => t.GUID == analystId);
            Assert.Equal("HardHatVideoAnalystClient", clientType.Name);
            Assert.Equal(new[] { analystId }, registry.RTVisualizers.Single(p => p.Key.Name == "HardHatVisualizer").Value);

            var client = (IVideoAnalystClient)Activator.CreateInstance(clientType, true);
            var square = new List<Point> { new Point(0.1, 0.1), new Point(0.5, 0.1), new Point(0.5, 0.5) };
            var zone = new AlertZone(Guid.NewGuid(), "Gate", AlertZoneType.MovingInZone, square, AlertZoneDirection.Both);
            var line = new AlertZone(Guid.NewGuid(), "Door", AlertZoneType.LineIntersection, square.Take(2).ToList(), AlertZoneDirection.Both);
            var settings = new ChannelSpecificSettings(new List<AlertInfo>
                {
                    new AlertInfo(true, false, false, new List<Color> { Color.White }, zone),
                    new AlertInfo(false, true, false, new List<Color>(), line),
                }, new System.Windows.Rect(0.1, 0.1, 0.05, 0.05), new System.Windows.Rect(0.2, 0.2, 0.7, 0.7), new ZoneBase(), false);

            var copy = (ChannelSpecificSettings)client.GetChannelSpecificSettingsCopy(settings);
            Assert.NotSame(settings.AlertInfos, copy.AlertInfos);
            var zones = client.GetZones(copy);
            Assert.Equal(new[] { zone.ZoneId, line.ZoneId }, zones.Select(z => z.Id).ToArray());
            Assert.Equal(string.Format(Localization.Strings.Plugins.HardHatDetection.ZoneTemplateName, "Gate"), zones[0].Name);
            Assert.Equal(string.Format(Localization.Strings.Plugins.HardHatDetection.LineTemplateName, "Door"), zones[1].Name);
            Assert.Empty(client.GetZones(null));
        }

        [Fact]
        public void HardHatTrackStatesReachTheClientThroughTheSafeReader()
        {
            Assert.Contains(typeof(TrajectoryStateVisualizationEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);

            var box = new Rect(0.2, 0.3, 0.1, 0.4);
            var noHat = new SafetyGearTrajectoryState(HeadDetectionResultType.HumanWithoutHardHat, SafetyVestResultType.WithVest,
                ClothesColorResultType.Undefined, box, true, 7, true, false, false, 7, 0, 0);
            var zone = new AlertZone(Guid.NewGuid(), "Gate", AlertZoneType.MovingInZone,
                new List<Point> { new Point(0, 0), new Point(1, 0), new Point(1, 1) }, AlertZoneDirection.Both);
            var sent = new TrajectoryStateVisualizationEvent(
                new List<HardHatDetection.Common.TrajectoryStates.TrajectoryState> { noHat, SafetyGearTrajectoryState.GetDefaultState(box) }, new List<AlertZone> { zone });

            var read = (TrajectoryStateVisualizationEvent)BinarySerializer.DeserializeSafe(BinarySerializer.Serialize(sent));

            var states = read.States.Cast<SafetyGearTrajectoryState>().ToList();
            Assert.Equal(2, states.Count);
            Assert.True(states[0].Alarm && states[0].IsHeadDetectionAlarm && !states[0].IsSafetyVestAlarm);
            Assert.Equal(HeadDetectionResultType.HumanWithoutHardHat, states[0].HeadDetectionResult);
            Assert.Equal(7, states[0].HeadDetectionAlarmFrameCount);
            Assert.Equal(box, states[0].LastNodeRect);
            Assert.False(states[1].Alarm);
            Assert.Equal(HeadDetectionResultType.Undefined, states[1].HeadDetectionResult);
            Assert.Equal(zone.ZoneId, read.AlertZones.Single().ZoneId);
            Assert.Equal(3, read.AlertZones.Single().Points.Count);
        }
    }
}
