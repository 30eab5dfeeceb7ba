using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Iptronic plug-in (006 IpDevicePlugin.cs) loaded by the server's plug-in host; channels made through the
    // registry as the server makes them: an IP2 channel streams its main stream (RtspLiveStream) from
    // DevicePluginChannelTests' RTSP camera (its 554 mapped to the stand-in's port); an IPC channel's main stream
    // (FrameStreamProvider over DvripSession) logs in to a stand-in DVRIP camera on 127.0.0.1 and decodes its frame,
    // and its detection stream starts under the server's MdStream and plays the RTSP camera's stream. The DVRIP helpers
    // serve other plug-ins' DVRIP stand-ins too.
    [Collection("LogFacade.LogManager")]
    public class IptronicPluginTests
    {
        private static readonly Guid Ipc = new Guid("02E2B104-BB63-4369-9C01-727478F19E7A");

        private static readonly Guid Ip2 = new Guid("CF5C175F-31F0-4116-8D59-1C337AC10E47");

        // The IPC type lists only the Caldabex detection port (34567), which its DVRIP stream (FrameStreamProvider) uses.
        [Fact]
        public void ServersPluginHostRegistersTheThreeIptronicModels()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "Iptronic IP2", "Iptronic IPC", "Iptronic IPL" }, registry.DevTypes.Values
                .Where(t => t.DevTypeBrandName == "Iptronic").Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName).OrderBy(n => n));
            Assert.Equal(new[] { 34567 }, registry.DevTypes[Ipc].ExternalNetworkPortDescriptors.Select(port => port.PortKey));
            Assert.Equal(NetworkConnectionTypes.Rtsp, registry.RtfrReferences[Ipc].Values.Single().ConnectionType);
        }

        // The IP2's main stream is its camera's /ch<channel + 1>/0 on the fixed 554, the key frame under the server's main stream.
        [Fact]
        public void Ip2ChannelStreamsItsMainStream()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            byte[] stapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ip2", DevTypeId = Ip2, ChannelNum = 1, Ip = "127.0.0.1", Login = "admin", Password = "123456",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                Assert.IsType<RtspLiveStream>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/ch2/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The IPC's main stream: login (1000), keep-alive (1006), the claim (1413) on a second connection, the start (1410)
        // on the first; then one media packet (signature FF 01) carrying an I-frame (00 00 01 FC, its 12-byte header) and
        // the next frame's start (00 00 01 FD), which hands the I-frame to the decoder.
        [Fact]
        public void IpcChannelStreamsItsMainStreamOverDvrip()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var commands = new List<string>();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var control = listener.AcceptTcpClient())
                    {
                        var c = control.GetStream();
                        lock (commands) commands.Add(DvripRead(c)); DvripWrite(c, 1001, "{ \"AliveInterval\" : 20, \"Ret\" : 100, \"SessionID\" : \"0x0000000B\" }\n");
                        lock (commands) commands.Add(DvripRead(c)); DvripWrite(c, 1007, "{ \"Ret\" : 100 }\n");
                        using (var media = listener.AcceptTcpClient())
                        {
                            var m = media.GetStream();
                            lock (commands) commands.Add(DvripRead(m)); DvripWrite(m, 1414, "{ \"Ret\" : 100 }\n");
                            lock (commands) commands.Add(DvripRead(c)); DvripWrite(c, 1411, "{ \"Ret\" : 100 }\n");
                            byte[] h264 = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80,
                                0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
                            var payload = new List<byte> { 0, 0, 1, 0xFC, 0, 0, 40, 30, 0, 0x42, 0, 0, 0, 0, 0, (byte)h264.Length };
                            payload.AddRange(h264);
                            payload.AddRange(new byte[] { 0, 0, 1, 0xFD, 0, 0, 0, 2, 0x41, 0x9A });
                            DvripPacket(m, 0x1FF, 0, payload.ToArray());
                            m.Read(new byte[1], 0, 1);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            camera.Start();
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ipc", DevTypeId = Ipc, Ip = "127.0.0.1", Login = "admin", Password = "",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)listener.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", commands.ToArray()));
                Assert.IsType<FrameStreamProvider>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (commands) Assert.Equal(new[] { "1000", "1006", "1413", "1410" }, commands.Select(c => c.Split(' ')[0]));
                lock (commands) Assert.Contains("\"Action\" : \"Start\", \"Parameter\" : { \"Channel\" : 0, ", commands[3]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }

        internal static string DvripRead(NetworkStream stream)
        {
            byte[] header = DvripReadExactly(stream, 20);
            return BitConverter.ToUInt16(header, 14) + " " + Encoding.ASCII.GetString(DvripReadExactly(stream, BitConverter.ToInt32(header, 16)));
        }

        private static byte[] DvripReadExactly(NetworkStream stream, int count)
        {
            var data = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(data, read, count - read)) == 0) throw new EndOfStreamException();
            return data;
        }

        internal static void DvripWrite(NetworkStream stream, int command, string body)
        {
            DvripPacket(stream, 0x1FF, command, Encoding.ASCII.GetBytes(body));
        }

        internal static void DvripPacket(NetworkStream stream, int head, int command, byte[] payload)
        {
            var packet = new List<byte>();
            packet.AddRange(BitConverter.GetBytes(head));
            packet.AddRange(BitConverter.GetBytes(11));
            packet.AddRange(BitConverter.GetBytes(0));
            packet.AddRange(BitConverter.GetBytes((ushort)0));
            packet.AddRange(BitConverter.GetBytes((ushort)command));
            packet.AddRange(BitConverter.GetBytes(payload.Length));
            packet.AddRange(payload);
            stream.Write(packet.ToArray(), 0, packet.Count);
        }

        [Fact]
        public void IptronicIpcDetectionStreamStartsUnderTheServersMdStream()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ipc", DevTypeId = Ipc, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                cameraService.StartStream(ChannelStreamTypes.MdStream);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MdStream);
                try
                {
                    Assert.IsType<MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("PLAY")); }, 10000), string.Join("|", requests.ToArray()));
                    lock (requests) Assert.Contains("/tcp_live/ch0_0 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
