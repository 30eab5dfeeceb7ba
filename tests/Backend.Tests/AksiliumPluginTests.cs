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
    // The Aksilium plug-in (AksiliumPlugin, its base model registered by CameraTypeRegistration) loaded by the server's
    // plug-in host: its two types; the base model's device archive (ArchiveFragmentProvider11 over ArchiveFileQuery)
    // listing the record files of a stand-in DVRIP device's file query; a channel of the base model (a type registered by
    // CameraTypeRegistration) streaming its main video under the server's SubStreamA (Primary) from NavigardPluginTests'
    // stand-in DVRIP device. All on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class AksiliumPluginTests
    {
        private static readonly Guid AksiliumIp = new Guid("0CA7E93A-4242-4C7A-BBA0-ACC674410CF0");

        private static readonly Guid AksiliumMotor = new Guid("0B9CBBCA-AE3C-4A9E-96B2-2193052B2CAD");

        // A packet of the device: its 20-byte header (0x1ff, session id 0x0B, sequence, command, length), then the text.
        private static byte[] Packet(ushort command, string text)
        {
            var body = Encoding.ASCII.GetBytes(text);
            return new byte[] { 0xFF, 1, 0, 0, 0x0B, 0, 0, 0, 0, 0, 0, 0, 0, 0 }.Concat(BitConverter.GetBytes(command))
                .Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
        }

        // The command id and text of the packet the driver sends.
        private static string Read(NetworkStream stream)
        {
            var header = new byte[20];
            StreamExtensions.ReadFully(stream, header, 0, 20);
            var body = new byte[BitConverter.ToInt32(header, 16)];
            StreamExtensions.ReadFully(stream, body, 0, body.Length);
            return BitConverter.ToUInt16(header, 14) + " " + Encoding.ASCII.GetString(body);
        }

        // The device on its port 34567 (mapped to the stand-in's port): answers the login with session id 0x0B and the file
        // query (1440) with its list (1441) of two files, sent after the packet given as other (if any).
        private static TcpListener DvripDevice(List<string> commands, byte[] other = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        client.ReceiveTimeout = 5000;
                        lock (commands) commands.Add(Read(stream));
                        var login = Packet(1001, "{ \"Ret\" : 100, \"AliveInterval\" : 20, \"SessionID\" : \"0x0000000B\" }\n");
                        stream.Write(login, 0, login.Length);
                        lock (commands) commands.Add(Read(stream));
                        if (other != null) stream.Write(other, 0, other.Length);
                        var list = Packet(1441, "{ \"Name\" : \"OPFileQuery\", \"OPFileQuery\" : [ " +
                            "{ \"BeginTime\" : \"2026-12-16 10:00:00\", \"EndTime\" : \"2026-12-16 10:15:00\", \"FileName\" : \"/idea0/2026-12-16/001/10.00.00-10.15.00[R][@1][0].h264\" }, " +
                            "{ \"BeginTime\" : \"2026-12-16 10:15:00\", \"EndTime\" : \"2026-12-16 10:20:30\", \"FileName\" : \"/idea0/2026-12-16/001/10.15.00-10.20.30[R][@2][0].h264\" } ], " +
                            "\"Ret\" : 100, \"SessionID\" : \"0x0000000B\" }\n");
                        stream.Write(list, 0, list.Length);
                        stream.ReadByte(); // until the driver hangs up
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Both Aksilium types registered by the plug-in host; the base model's device archive logs in on its own
        // connection, asks the files from the range's start (local time) with the session it got, and gives each file
        // of the answer as a fragment of its times in UTC.
        [Fact]
        public void AksiliumArchiveGivesTheFilesOfTheDevicesFileQueryAsFragments()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Aksilium IP-xxx xxx (xxx)", registry.DevTypes[AksiliumIp].DevTypeBrandName + " " + registry.DevTypes[AksiliumIp].DevTypeModelName);
            Assert.Equal("Aksilium IP-xxx xxx (xxx) SD,Motor", registry.DevTypes[AksiliumMotor].DevTypeBrandName + " " + registry.DevTypes[AksiliumMotor].DevTypeModelName);
            var commands = new List<string>();
            var device = DvripDevice(commands);
            try
            {
                var cameraService = (CameraStreamProvider)registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "aksilium", DevTypeId = AksiliumIp, Ip = "127.0.0.1", Login = "admin", Password = "",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var start = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Local);
                var fragments = ((ArchiveFragmentProvider)cameraService.AnalystControllerSource).GetArchiveFragments(start.ToUniversalTime(), start.AddHours(1).ToUniversalTime());

                Assert.Equal(new[] { start, start.AddMinutes(15) }.Select(t => t.ToUniversalTime()), fragments.Select(f => f.StartTime));
                Assert.Equal(new[] { start.AddMinutes(15), start.AddMinutes(20.5) }.Select(t => t.ToUniversalTime()), fragments.Select(f => f.EndTime));
                lock (commands)
                {
                    Assert.StartsWith("1000 { \"EncryptType\" : \"MD5\", \"LoginType\" : \"DVRIP-Web\"", commands[0]);
                    Assert.StartsWith("1440 { \"Name\": \"OPFileQuery\",\"OPFileQuery\": {\"BeginTime\": \"2026-12-16 10:00:00\",", commands[1]);
                    Assert.EndsWith("\"SessionID\": \"0x0000000B\" }", commands[1]);
                }
            }
            finally
            {
                device.Stop();
            }
        }

        // A packet of another command that the device sends before the file list is passed over whole, so the list
        // that follows is still read from its own header.
        [Fact]
        public void AksiliumArchiveSkipsAnotherPacketOfTheDeviceBeforeTheFileList()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var commands = new List<string>();
            var device = DvripDevice(commands, Packet(1006, "{ \"Name\" : \"KeepAlive\", \"Ret\" : 100, \"SessionID\" : \"0x0000000B\" }\n"));
            try
            {
                var cameraService = (CameraStreamProvider)registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "aksilium", DevTypeId = AksiliumIp, Ip = "127.0.0.1", Login = "admin", Password = "",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var start = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Local);
                var fragments = ((ArchiveFragmentProvider)cameraService.AnalystControllerSource).GetArchiveFragments(start.ToUniversalTime(), start.AddHours(1).ToUniversalTime());

                Assert.Equal(new[] { start, start.AddMinutes(15) }.Select(t => t.ToUniversalTime()), fragments.Select(f => f.StartTime));
                Assert.Equal(new[] { start.AddMinutes(15), start.AddMinutes(20.5) }.Select(t => t.ToUniversalTime()), fragments.Select(f => f.EndTime));
            }
            finally
            {
                device.Stop();
            }
        }

        [Fact]
        public void CameraTypeRegistrationChannelStreamsItsMainVideoUnderTheServersName()
        {
            var h264 = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            int time = (24 << 26) | (1 << 22) | (1 << 17);
            var frame = new byte[] { 0, 0, 1, 0xFC, 2, 25, 80, 45, (byte)(time >> 24), (byte)(time >> 16), (byte)(time >> 8), (byte)time, 0, 0, 0, (byte)h264.Length }
                .Concat(h264).ToArray();
            var commands = new List<ushort>();
            var device = NavigardPluginTests.DvripDevice(frame, commands);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "aksilium", DevTypeId = AksiliumIp, Ip = "127.0.0.1", Login = "admin", Password = "",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<FrameStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join(",", commands.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
