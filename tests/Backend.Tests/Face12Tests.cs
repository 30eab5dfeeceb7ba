using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CommonTools.Algorithms.Tracking;
using Gardalor;
using Gardalor.Analysis;
using GUISDK;
using HardHatDetection.Common;
using Xunit;
using Point = System.Windows.Point;

namespace Backend.Tests
{
    // Issue 41, part face12: 042's hard hat client plug-in (BEC05C55), loaded by the plug-in host: its analyst client
    // (the settings editor's side of the server analyst AC4507D5) and its visualiser for that analyst's channels (WPF:
    // named, not made). The client edits a deep copy of a channel's settings and names each alert zone as a zone or a line.
    public class Face12Tests
    {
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
    }
}
