using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 3 (issues 30, 24), part devGO (session 14): files directly in 006_MideDor/src named [G-Og-o]*.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class DevGOTests
    {
        private static ConnectionParameters Params()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devGO-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // Runs the simulator's channel stream until `count` camera built-in analyst events came, then stops it.
        private static List<RawEvent> Events(string typeName, int count)
        {
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true),
                Params(), new SubStreamParameters(StreamTypes.Main));
            var events = new List<RawEvent>();
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event.GetType().Namespace.StartsWith("Basic.Device.Analysts")) // not the stream's connection events
                    lock (events) events.Add(e.Event);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= count; }, 20000));
                lock (events) return events.Take(count).ToList();
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }
        }

        // LeftObjectEventSimulator: a left object, then its removal.
        [Fact]
        public void LeftObjectEventSimulatorReportsLeftThenRemoved()
        {
            var events = Events("LeftObjectEventSimulator", 2);
            Assert.IsType<Basic.Device.Analysts.LeftAndRemovedObjects.CameraBuiltInLeftObjectDetectionEvent>(events[0]);
            Assert.IsType<Basic.Device.Analysts.LeftAndRemovedObjects.CameraBuiltInRemovedObjectDetectionEvent>(events[1]);
        }

        // LineCrossingEventSimulator: line 1, vertical at x 250 (250..750), is crossed, then released 3 s later.
        [Fact]
        public void LineCrossingEventSimulatorCrossesAndReleasesLineOne()
        {
            var events = Events("LineCrossingEventSimulator", 2).Cast<Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent>().ToList();
            Assert.Equal(new[] { 1, 1 }, events.Select(e => e.LineId).ToArray());
            Assert.Equal(new[] { true, false }, events.Select(e => e.IsActive).ToArray());
            Assert.Equal(250, events[0].Point1PositionX);
        }

        // ObjectDetectionEventSimulator: a face, a person, a plate, then the vehicles car, truck, bus, other, motorcycle.
        [Fact]
        public void ObjectDetectionEventSimulatorReportsEachObjectInTurn()
        {
            var events = Events("ObjectDetectionEventSimulator", 8);
            Assert.IsType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInFaceDetectionEvent>(events[0]);
            Assert.IsType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPersonDetectionEvent>(events[1]);
            Assert.IsType<Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInPlateDetectionEvent>(events[2]);
            var V = typeof(Basic.Device.Analysts.ObjectDetection.ObjectDetectionVehicleType);
            Assert.Equal(new[] { "Car", "Truck", "Bus", "Other", "Motorcycle" }, events.Skip(3)
                .Select(e => Enum.GetName(V, ((Basic.Device.Analysts.ObjectDetection.Events.CameraBuiltInVehicleDetectionEvent)e).VehicleDetectionType)).ToArray());
        }
    }
}
