using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Rest.Exceptions;
using QueueCounter.Common;
using Xunit;

namespace Backend.Tests
{
    // Issue 39, part heat17: the queue counter's REST settings (045 `PluginSettingsConverter`, its DTOs and validator),
    // with the JSON converter the server hands its plug-ins and REST resources (078 `NewtonsoftJsonConverter`).
    public class Heat17Tests
    {
        private static PluginSettingsConverter NewConverter()
        {
            var type = typeof(PluginSettingsConverter).Assembly.GetType("NewtonsoftJsonConverter");
            return new PluginSettingsConverter((IJsonConverter)Activator.CreateInstance(type, true));
        }

        private static QueueDetectionZone Zone(string name, int maxAllowed)
        {
            return new QueueDetectionZone(Guid.NewGuid(), new GUISDK.ZonePolygon(Guid.NewGuid(), name, new[] { new System.Windows.Point(0.25, 0.5), new System.Windows.Point(0.75, 1) }), SmoothingMode.Interval10Sec, Sensitivity.Medium,
                maxAllowed, true);
        }

        private static PluginSettings Settings(params QueueDetectionZone[] zones)
        {
            return new PluginSettings { channelSpecificSettings = new ChannelSpecificSettings(zones.ToList()) };
        }

        // The zones written to the REST JSON come back from it as they were (contour, smoothing, sensitivity, alert); a JSON without zones keeps the current ones.
        [Fact]
        public void RestSettingsCarryTheZonesBothWays()
        {
            var converter = NewConverter();
            var zone = Zone("Kassa 1", 7);
            var json = converter.Serialize(Settings(zone));

            var read = (ChannelSpecificSettings)converter.Deserialize(json, Settings(Zone("Other", 3))).channelSpecificSettings;
            var back = Assert.Single(read.DetectionZones);
            Assert.Equal(zone.Id, back.Id);
            Assert.Equal("Kassa 1", back.Name);
            Assert.Equal(7, back.MaxAllowedCount);
            Assert.Equal(zone.SmoothingMode, back.SmoothingMode);
            Assert.Equal(zone.Sensitivity, back.Sensitivity);
            Assert.True(back.ShouldAlertOnMaxCount);
            Assert.Equal(zone.Contour.Id, back.Contour.Id);
            Assert.Equal(zone.Contour.Points, back.Contour.Points);

            var current = Settings(Zone("Desk", 2));
            var kept = (ChannelSpecificSettings)converter.Deserialize("{}", current).channelSpecificSettings;
            Assert.Equal(((ChannelSpecificSettings)current.channelSpecificSettings).DetectionZones[0].Id, Assert.Single(kept.DetectionZones).Id);
        }

        // The validator refuses 0 or 7 zones, a name over 10 letters and an allowed count out of 1..99.
        [Fact]
        public void RestSettingsRefuseZonesOutOfTheirRules()
        {
            var converter = NewConverter();
            var current = Settings(Zone("Desk", 2));
            Func<PluginSettings, string> json = s => converter.Serialize(s);

            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Enumerable.Range(1, 7).Select(i => Zone("Z" + i, 5)).ToArray())), current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize("{\"ChannelSettings\":{\"DetectionZones\":[]}}", current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Zone("Entrance 12", 5))), current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Zone("Desk", 0))), current));
            Assert.Throws<RestParsingException>(() => converter.Deserialize(json(Settings(Zone("Desk", 100))), current));
            Assert.Equal(6, ((ChannelSpecificSettings)converter.Deserialize(json(Settings(Enumerable.Range(1, 6).Select(i => Zone("Z" + i, 99)).ToArray())), current)
                .channelSpecificSettings).DetectionZones.Count);
        }
    }
}
