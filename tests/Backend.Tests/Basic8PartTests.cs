using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // 003 and the 006 subfolders, part basic8 (issue 24, session 8): the IPEYE plug-in (006 MideDor/IpeyePlugin.cs),
    // registered by the server's plug-in host, its channel streaming from a stand-in camera on 127.0.0.1 and its PTZ
    // controller (IpeyePtzCamera) reading the camera's preset list over the TopSee control port.
    [Collection("LogFacade.LogManager")] // the plug-in and its driver log through the host's camera log manager
    public class Basic8PartTests
    {
        // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
        private static readonly byte[] Rfc2435Picture = { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };

        private static readonly Guid IpeyeType = new Guid("7201DF65-EE7C-4EC0-ADA6-C0542870B6AB");

        [Fact]
        public void IpeyeChannelStreamsTheCamerasJpegPicturesThroughItsVideoStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("IPEYE", registry.DevTypes[IpeyeType].DevTypeBrandName);
            Assert.Equal("3801P, 3802, 3811", registry.DevTypes[IpeyeType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[IpeyeType].ContainsKey(VideoStreamFormats.MJPEG));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, Rfc2435Picture, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpeyeType, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MideDor.IpeyeVideoStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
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

        // The camera's HTTP page names its PTZ port (/cgi-bin/getptzport.cgi); on that port it takes the TopSee
        // messages (signature, big-endian length, XML) and answers the preset-list command with "3^1^2^5^".
        [Fact]
        public void IpeyePtzControllerLogsInOnTheNamedPortAndReadsThePresetList()
        {
            var ptzPort = new TcpListener(IPAddress.Loopback, 0);
            ptzPort.Start();
            var http = new TcpListener(IPAddress.Loopback, 0);
            http.Start();
            var messages = new List<string>();
            new Thread(() =>
            {
                try
                {
                    using (var client = http.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        var body = ((IPEndPoint)ptzPort.LocalEndpoint).Port.ToString();
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = ptzPort.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        while (true)
                        {
                            var head = ReadExactly(stream, 8);
                            int length = (head[4] << 24) | (head[5] << 16) | (head[6] << 8) | head[7];
                            var text = Encoding.ASCII.GetString(ReadExactly(stream, length));
                            lock (messages) messages.Add(text);
                            if (text.Contains("<cmd>GetPresetList</cmd>"))
                            {
                                var reply = Encoding.ASCII.GetBytes("3^1^2^5^");
                                stream.Write(new byte[] { 0x58, 0x91, 0x58, 0x51, 0, 0, 0, (byte)reply.Length }, 0, 8);
                                stream.Write(reply, 0, reply.Length);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpeyeType, Ip = "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                };
                var cameraService = (CameraService)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var ptz = Assert.IsType<MideDor.IpeyePtzCamera>(cameraService.ArchiveSourceProvider);
                ptz.Reinitialization();
                try
                {
                    Assert.Equal(new[] { "1", "2", "5" }, ptz.GetPresetsNames());
                }
                finally
                {
                    ptz.CleanUp();
                }
                lock (messages)
                {
                    Assert.Contains("Msg_type=\"USER_AUTH_MESSAGE\"", messages[0]);
                    Assert.Contains("Username=\"admin\"", messages[0]);
                }
            }
            finally
            {
                http.Stop();
                ptzPort.Stop();
            }
        }

        private static byte[] ReadExactly(System.IO.Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new System.IO.EndOfStreamException();
                read += n;
            }
            return buffer;
        }
    }
}
