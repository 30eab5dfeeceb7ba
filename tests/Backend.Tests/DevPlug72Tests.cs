using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug72, session 23): the EDS plug-in (MacroscopPlugin41, a Caldabex 6xxx type) loaded by
    // the server's plug-in host; its EVDA channel's main stream on the built Caldabex Alert type's driver (DefaultSubStream,
    // RTSP) made through the registry as the server makes it, from DevicePluginChannelTests' stand-in RTSP camera (its 554
    // mapped to the stand-in's port) on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug72Tests
    {
        private static readonly Guid Evda = new Guid("02B25496-82AD-47D4-B453-9F55302AB1AF");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the type with its 34567 detection port and the DVRIP archive's speeds; an H.264 channel's main
        // stream plays /tcp_live/ch0_0 on the camera's RTSP port and hands on the key frame.
        [Fact]
        public void EvdaChannelStreamsTheCamerasMainRtspStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[Evda];
            Assert.Equal("EDS EVDA", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Contains(type.ExternalNetworkPortDescriptors, port => port.PortKey == 34567);
            Assert.Equal(new[] { 0.5, 1, 2 }, type.ArchivePlaybackSpeeds);

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "evda", DevTypeId = Evda, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<DefaultSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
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

        // The IPc plug-in (MacroscopPlugin3): an MJPEG IPc-09 channel (MjpegStreamProvider2 on the built B-series session
        // CameraStreamClient2) reads the data port off the camera's page, logs in there in two steps and hands on the JPEG
        // of the first packet, from DevPlug63Tests' stand-in data port on 127.0.0.1.
        [Fact]
        public void IpcChannelLogsInOnThePortOfItsPageAndStreamsItsPicture()
        {
            var ipc09 = new Guid("87DBA880-2068-4F78-83D1-60999C5F295F");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("IPc IPc-09", registry.DevTypes[ipc09].DevTypeBrandName + " " + registry.DevTypes[ipc09].DevTypeModelName);

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var logins = new List<int>();
            var requests = new List<string>();
            var data = DevPlug63Tests.DataPort(jpeg, logins);
            int dataPort = ((IPEndPoint)data.LocalEndpoint).Port;
            var camera = Dev5moTests.HttpCamera(path => path == "/"
                ? "<script>\r\ndocument.fmlogin.port.options[0]=new Option('" + dataPort + "','" + dataPort + "');\r\n</script>\r\n" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ipc", DevTypeId = ipc09, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MjpegStreamProvider2>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    var picture = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame).UndecodedRefData;
                    Assert.Equal(jpeg, picture.Buffer.Skip(picture.Offset).Take(picture.Length).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                data.Stop();
                camera.Stop();
            }
            lock (logins) Assert.Equal(new[] { 0, 1 }, logins);
        }

        // The IPc-3300 (MacroscopPlugin3): its H.264 main stream (RtspStreamProvider3, on the built RtspFrameProvider) plays
        // the camera's /cam/realmonitor channel 1, subtype 0, on the RTSP port 554 (mapped to the stand-in's port).
        [Fact]
        public void Ipc3300ChannelPlaysTheRealmonitorStreamOnTheRtspPort()
        {
            var ipc3300 = new Guid("DEB60C3C-92F6-42AB-AFDC-218BAC85E357");
            var registry = PluginFactory.GetDeviceRegistry();
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ipc3300", DevTypeId = ipc3300, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspStreamProvider3>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Contains("/cam/realmonitor?channel=1&subtype=0 ", requests.First(r => r.StartsWith("DESCRIBE")));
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

        // The K&D camera's data port as FrameStreamClient (FrameStreamClient.2.cs) speaks it: two logins of 112 bytes, each
        // answered by 296 bytes (the first with the key of the second after byte 32); then one packet: packet header
        // (0x4567, fragment 0 in bytes 8-11), frame header (subtype 14, data length = 32-byte descriptor + picture), the
        // length of what follows, the frame header again, the descriptor, the picture.
        private static TcpListener KdDataPort(byte[] jpeg, List<int> logins)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (int step = 0; step < 2; step++)
                    {
                        var client = listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        for (int n = 0, read; n < 112; n += read)
                            if ((read = stream.Read(new byte[112], 0, 112 - n)) < 1) throw new InvalidOperationException("closed");
                        lock (logins) logins.Add(step);
                        var answer = new byte[296];
                        System.Text.Encoding.ASCII.GetBytes("key").CopyTo(answer, 32);
                        stream.Write(answer, 0, answer.Length);
                        if (step == 0) continue;
                        var frameHeader = new byte[12];
                        frameHeader[3] = 14;
                        BitConverter.GetBytes(32 + jpeg.Length).CopyTo(frameHeader, 4);
                        var packet = new byte[16 + 12 + 4 + 12 + 32 + jpeg.Length];
                        BitConverter.GetBytes(0x4567).CopyTo(packet, 0);
                        frameHeader.CopyTo(packet, 16);
                        BitConverter.GetBytes(12 + 32 + jpeg.Length).CopyTo(packet, 28);
                        frameHeader.CopyTo(packet, 32);
                        jpeg.CopyTo(packet, 76);
                        stream.Write(packet, 0, packet.Length);
                        while (stream.Read(new byte[1], 0, 1) > 0) { }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The K&D plug-in (KdPlugin, MacroscopPlugin4.cs): an MJPEG KD-HA11XC72 channel (MjpegPortProbingProvider on
        // FrameStreamClient) reads the data port off the camera's /login.asp, logs in there in two steps and hands on the
        // JPEG of the first packet.
        [Fact]
        public void KdChannelLogsInOnThePortOfItsLoginPageAndStreamsItsPicture()
        {
            var kd = new Guid("808B6819-3961-4D14-B105-4461670F1E8B");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("K&D KD-HA11XC72", registry.DevTypes[kd].DevTypeBrandName + " " + registry.DevTypes[kd].DevTypeModelName);

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 4, 5, 6, 0xFF, 0xD9 };
            var logins = new List<int>();
            var requests = new List<string>();
            var data = KdDataPort(jpeg, logins);
            int dataPort = ((IPEndPoint)data.LocalEndpoint).Port;
            var camera = Dev5moTests.HttpCamera(path => path == "/login.asp"
                ? "<script>\r\ndocument.fmlogin.port.options[0]=new Option('" + dataPort + "','" + dataPort + "');\r\n</script>\r\n" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "kd", DevTypeId = kd, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MjpegPortProbingProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    var picture = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame).UndecodedRefData;
                    Assert.Equal(jpeg, picture.Buffer.Skip(picture.Offset).Take(picture.Length).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                data.Stop();
                camera.Stop();
            }
            lock (logins) Assert.Equal(new[] { 0, 1 }, logins);
        }
    }
}
