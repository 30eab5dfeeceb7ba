using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using Gardalor.OrionCOMBridge;
using Gardalor.OrionCOMPacket;
using Xunit;

namespace Backend.Tests
{
    // Issue 35 (part bridge35): the alarm-system bridge (101) speaks the wire codes of OrionPacket.cs (the newer
    // protocol its sync thread reads and writes): the datagrams it hands the alarm system's COM server and reads from
    // it carry those codes (ClientIsClosing 11, CameraStateQuery 12, OnCameraConnected 1200), not the older protocol's.
    public class Bridge35Tests
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        // The alarm system's COM server as the bridge sees it (IOrionCore): keeps what the bridge sends.
        private sealed class OrionCore : IOrionCore
        {
            public readonly List<byte[]> Sent = new List<byte[]>();

            public string DoCommand(string req) => string.Empty;

            public void NewEvent(object data) => Sent.Add((byte[])data);
        }

        [Fact]
        public void TheBridgeSpeaksTheNewerProtocolsCodesToTheAlarmSystem()
        {
            // A bridge connected to the COM server (Connect activates it through COM, which Mono has not: the
            // connected state is set as Connect leaves it).
            var core = new OrionCore();
            var bridge = new OrionBridge { OwnIPAddress = IPAddress.Parse("10.0.0.7") };
            typeof(OrionBridge).GetField("orionCoreInterface", Private).SetValue(bridge, core);
            typeof(OrionBridge).GetField("isConnected", Private).SetValue(bridge, true);
            var previous = OrionBridge.Instance;
            OrionBridge.Instance = bridge;
            try
            {
                bridge.Disconnect();
            }
            finally
            {
                OrionBridge.Instance = previous;
            }

            // The closing datagram: header count, source address, signature, opcode.
            Assert.Single(core.Sent);
            var reader = new BinaryReader(new MemoryStream(core.Sent[0]));
            Assert.Equal(0, reader.ReadInt32());
            Assert.Equal(IPAddress.Parse("10.0.0.7"), new IPAddress(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(reader.ReadInt32()))));
            Assert.Equal(0x4d, reader.ReadInt32());
            Assert.Equal(11, reader.ReadInt32());
            Assert.False(bridge.IsConnected);

            // The server's camera state query for camera 5, as its bytes come (a 544-byte packet slot each).
            var buffer = new MemoryStream();
            var writer = new BinaryWriter(buffer);
            writer.Write(1);
            writer.Write(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(IPAddress.Parse("10.0.0.1").GetAddressBytes(), 0)));
            writer.Write(0x4d);
            writer.Write(12);
            writer.Write(0);
            var time = new DateTime(2026, 12, 16, 4, 0, 0, DateTimeKind.Utc);
            writer.Write(time.ToBinary());
            writer.Write(1200);
            writer.Write(5);
            writer.Write(-1);
            writer.Write(0);
            writer.Write(new byte[520]);

            OrionDatagram query = null;
            var sink = new OrionEventSink();
            sink.eventHandler += d => query = d;
            sink.OnCommVideoCl(buffer.ToArray());

            Assert.Equal(OrionOpcode.CameraStateQuery, query.Opcode);
            Assert.Equal(IPAddress.Parse("10.0.0.1"), query.SourceAddress);
            Assert.Equal(5, query.Packets[0].CameraID);
            Assert.Equal(OrionCameraEvent.OnCameraConnected, query.Packets[0].EventType);
            Assert.Equal(time, query.Packets[0].EventDateTime);
        }
    }
}
