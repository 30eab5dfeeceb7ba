using System;
using System.Collections.Generic;
using System.Windows;
using CommonTools.Algorithms.Tracking;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Analysis.VideoAnalysts;
using Tracking.Common;
using Tracking.Common.Events;
using Xunit;
using TrackAlertZoneElementEvent = Tracking.Common.Events.TrackAlertZoneElementEvent;

namespace Backend.Tests
{
    public class TrackingCommonTests
    {
        // The server's plug-in host loads the tracking's common plug-in, which makes the tracker's events known; an
        // alert zone event carries its zone (kept as bytes) to the other side whole: points, dwell time, classes.
        [Fact]
        public void ServerKnowsTheTrackingEventsAndAZoneEventCarriesItsZone()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p.Name == "Tracking.Common");
            Assert.Contains(typeof(TrackAlertSaveableEvent), host.ExternalEventTypes);
            Assert.Contains(typeof(TrackAlertZoneElementEvent), host.ExternalEventTypes);

            var zone = new TrackingAlertZone(Guid.NewGuid(), "gate", AlertZoneType.MovingInZone,
                new List<Point> { new Point(0.1, 0.1), new Point(0.9, 0.1), new Point(0.5, 0.8) }, AlertZoneDirection.Both,
                45, DetectionClasses.Person, DetectionSubClasses.Human);
            var ev = new TrackAlertZoneElementEvent { AlertZoneID = zone.ZoneId, Settings = zone };
            var read = ev.Settings;

            Assert.NotSame(zone, read);
            Assert.Equal(zone.ZoneId, read.ZoneId);
            Assert.Equal(45, read.Time);
            Assert.Equal(DetectionClasses.Person, read.DetectionClasses);
            Assert.Equal(new Point(0.5, 0.8), read.Points[2]);
        }
    }
}
