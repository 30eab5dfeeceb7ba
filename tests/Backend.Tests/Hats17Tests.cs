using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonTools.Algorithms.Tracking;
using Gardalor;
using HardHatDetection.Common;
using HardHatDetection.Common.Events;
using HardHatDetection.Common.TrajectoryStates;
using Xunit;

namespace Backend.Tests
{
    // Issue 41 (part hats17): the hard hat plug-in's track states. The server-side plug-in (049, loaded by the plug-in
    // host) registers the visualisation event that carries each track's safety gear state and the alert zones to the
    // client's HardHatVisualizer (042); the event goes through the server's serializer and is read back by the
    // safe reader, which takes only marked types.
    public class Hats17Tests
    {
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
                new List<TrajectoryState> { noHat, SafetyGearTrajectoryState.GetDefaultState(box) }, new List<AlertZone> { zone });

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
