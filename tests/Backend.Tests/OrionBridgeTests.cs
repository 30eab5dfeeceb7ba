using System;
using System.Net;
using Gardalor.OrionCOMBridge;
using Gardalor.OrionCOMPacket;
using Xunit;

namespace Backend.Tests
{
    // Issue 35: the bridge to the alarm system (101): the alarm system's COM server hands each datagram to the bridge's
    // event sink as bytes; the sink reads the camera events back and passes them on.
    public class OrionBridgeTests
    {
        [Fact]
        public void EventSinkReadsTheDatagramTheAlarmSystemSends()
        {
            var time = new DateTime(2026, 5, 1, 12, 30, 0, DateTimeKind.Utc);
            var sent = new OrionDatagram(OrionOpcode.MonitorCmd) { SourceAddress = IPAddress.Parse("10.1.2.3") };
            sent.AddPacket(new OrionEventPacket(7, OrionCameraEvent.OnShowMonitor, time));
            sent.AddPacket(new OrionEventPacket(9, OrionCameraEvent.OnCameraRecordBegin, time));

            OrionDatagram received = null;
            var sink = new OrionEventSink();
            sink.eventHandler += d => received = d;
            sink.OnCommVideoCl(sent.ToArray());

            Assert.Equal(OrionOpcode.MonitorCmd, received.Opcode);
            Assert.Equal(IPAddress.Parse("10.1.2.3"), received.SourceAddress);
            Assert.Equal(2, received.Packets.Length);
            Assert.Equal(9, received.Packets[1].CameraID);
            Assert.Equal(OrionCameraEvent.OnCameraRecordBegin, received.Packets[1].EventType);
            Assert.Equal(time, received.Packets[0].EventDateTime);

            // A fifth packet does not fit the datagram.
            for (var i = 0; i < 2; i++)
                sent.AddPacket(new OrionEventPacket(i, OrionCameraEvent.OnCameraConnected, time));
            Assert.Throws<Exception>(() => sent.AddPacket(new OrionEventPacket(5, OrionCameraEvent.OnCameraConnected, time)));
        }
    }
}
