using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Registration;
using Gardalor.MacroscopOrionBridge;
using Gardalor.OrionCOMBridge;
using Gardalor.OrionCOMPacket;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The bridge to the alarm system (101). The alarm system's COM server hands each datagram to the bridge's event
    // sink as bytes; the sink reads the camera events back and passes them on. The bridge speaks the wire codes of
    // OrionPacket.cs (the newer protocol its sync thread reads and writes): the datagrams it hands the alarm system's
    // COM server and reads from it carry those codes (ClientIsClosing 11, CameraStateQuery 12, OnCameraConnected 1200),
    // not the older protocol's. The bridge's sync thread turns its bound cameras' channel events into the camera
    // packets it sends the alarm system. SyncThread itself keeps its monitors (WPF windows) in a field, so Mono cannot
    // load it: its job is followed here through the pieces it joins, as its code calls them: the camera's live channel
    // made by the bridge's video server side (VideoServerBridge: its events come from the info channel to the channel's
    // server), the channels' event queue attached to it as the sync thread attaches its own, the camera's state taking
    // each event (OrionCameraState.ApplyChannelEvent, as SyncThread.OnRealTimeChannelEvent does) and the datagram
    // handed to the alarm system's COM server by the bridge's OrionBridge (as the sync thread's loop sends it).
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

        [Fact]
        public void ACameraConnectedOnTheRunningServerReachesTheAlarmSystemAsItsPacket()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            var previousSettings = Settings.Instance;
            var previousBridge = OrionBridge.Instance;
            RealTimeCameraChannel channel = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var config = reader.TryGetSingleServerConfig().Config.GetDeepCopy();
                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) => null;
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType);
                var camera = new SecChannel { Id = Guid.NewGuid(), Name = "gate", DevTypeId = devType.DeviceTypeGuid };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, camera);
                config.BindChannelToServer(camera.Id, reader.TryGetServerId());
                InfoChannel.Initialize("127.0.0.1", reader.GetPortSettings().GetHttpPort(), config);
                InfoChannel.EstablishInfoChannels(new AuthInfo { UserName = config.SuperUser, Password = config.SuperPass }, false);

                // The bridge's settings: the camera bound to the alarm system's number 7.
                Settings.Instance = new Settings();
                Settings.Instance.MacroscopIds.Add(camera.Id);
                Settings.Instance.OrionIds.Add(7);
                VideoServerBridge.Instance = new VideoServerBridge();
                channel = VideoServerBridge.Instance.CreateRealTimeCameraChannel(camera.Id, true);
                Assert.Equal("gate", channel.Name);
                Assert.True(channel.EventReceiver.Active);
                var channelsEventQueue = new CommonTools.DataQueue.DataQueue<CoreEvent>(8 * 1024, false);
                channel.AttachEventQueue(Guid.NewGuid(), channelsEventQueue);

                // The server answers the channel's info channel: the camera is connected. The receiver reported the
                // link's state when it subscribed, before the queue was attached (as the sync thread attaches its own):
                // the connected info channel repeats its connection event to its listeners (CallConnectCallback).
                var infoChannel = InfoChannel.GetInfoChannelByObjectId(camera.Id);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => infoChannel.IsConnected, 20000));
                infoChannel.CallConnectCallback();
                var state = new OrionCameraState(Settings.Instance.GetCameraSettings(camera.Id));
                OrionEventPacket packet = null;
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (packet == null && DateTime.UtcNow < deadline)
                {
                    CoreEvent coreEvent = channelsEventQueue.Dequeue(500);
                    if (coreEvent != null)
                    {
                        Assert.Equal(camera.Id, coreEvent.ChannelId);
                        packet = state.ApplyChannelEvent(7, coreEvent.RawEvent);
                    }
                }
                Assert.NotNull(packet);
                Assert.Equal(OrionCameraEvent.OnCameraConnected, packet.EventType);
                Assert.True(state.IsConnected);

                // As the sync thread's loop sends it to the alarm system's COM server.
                var datagram = new OrionDatagram(OrionOpcode.ClientEvent);
                datagram.AddPacket(packet);
                var core = new OrionCore();
                var bridge = new OrionBridge { OwnIPAddress = IPAddress.Loopback };
                typeof(OrionBridge).GetField("orionCoreInterface", Private).SetValue(bridge, core);
                typeof(OrionBridge).GetField("isConnected", Private).SetValue(bridge, true);
                OrionBridge.Instance = bridge;
                OrionBridge.Instance.Send(datagram);
                var bytes = new BinaryReader(new MemoryStream(Assert.Single(core.Sent)));
                Assert.Equal(1, bytes.ReadInt32());
                bytes.ReadInt32();
                Assert.Equal(0x4d, bytes.ReadInt32());
                Assert.Equal(0, bytes.ReadInt32());
                bytes.ReadInt32();
                bytes.ReadInt64();
                Assert.Equal(1200, bytes.ReadInt32());
                Assert.Equal(7, bytes.ReadInt32());
            }
            finally
            {
                if (channel != null)
                    channel.EventReceiver.StopReceiving();
                Settings.Instance = previousSettings;
                OrionBridge.Instance = previousBridge;
                InfoChannel.StopAllInfoChannels();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The motion detector's alarms go to the alarm system only while it has the camera's detector enabled (its
        // DisableMDetector command, which ends an open alarm itself): motion then gives no alarm, and the end of motion
        // begun before no second end.
        [Fact]
        public void MotionAlarmsGoOnlyWhileTheCamerasDetectorIsEnabled()
        {
            var state = new OrionCameraState(new OrionCameraSettings());
            Assert.Equal(OrionCameraEvent.OnMDetectorAlarmBegin, state.ApplyChannelEvent(3, new MotionDetectionEvent()).EventType);
            Assert.Null(state.ApplyChannelEvent(3, new MotionDetectionEvent()));
            state.Settings.IsMDEnabled = false;
            Assert.Null(state.ApplyChannelEvent(3, new NoMotionDetectionEvent()));
            Assert.Null(state.ApplyChannelEvent(3, new MotionDetectionEvent()));
            state.Settings.IsMDEnabled = true;
            var begin = state.ApplyChannelEvent(3, new MotionDetectionEvent());
            Assert.Equal(OrionCameraEvent.OnMDetectorAlarmBegin, begin.EventType);
            Assert.Equal(3, begin.CameraID);
            Assert.Equal(OrionCameraEvent.OnMDetectorAlarmEnd, state.ApplyChannelEvent(3, new NoMotionDetectionEvent()).EventType);
        }
    }
}
