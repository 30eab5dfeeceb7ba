using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // 006's RTSP stream drivers (006_MideDor's CameraStreaming and the plug-ins' own) on 003's RtspFrameProvider and
    // the bases RtspStreamBase and RtspStreamBase2, each made as its plug-in makes it and started as a channel starts
    // it against a stand-in camera on 127.0.0.1 (its HTTP configuration page and its RTSP server, this class's own or
    // DevicePluginChannelTests'): the port and path each reads from the camera or its settings, the logins some need,
    // and the key frame handed on. The drivers on the TCP RTSP client's sources (006 MideDor's HttpPortDiscoveryStream
    // on H264CameraSource2 and RawDataCameraStream on GenericCameraSource) learn their ports from ServerInfo.cgi, open
    // the data channel and stream. Also the camera configuration and URL builder the drivers take their paths from.
    [Collection("LogFacade.LogManager")]
    public class RtspFrameProviderTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };

        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        private static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        private static CameraStreamBase CreateStream(string typeName, string address, Dictionary<int, ExternalNetworkPortInfo> ports, SubStreamParameters subParams)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-frame-provider-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, subParams);
        }

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // The camera's web server on loopback: answers every GET with the given text, one request a connection.
        private static TcpListener HttpCamera(string body, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            // A form post's body is read too, so that the reply is not cut off by unread data at the close.
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length +
                                "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The camera's RTSP server on loopback: answers with the given SDP and, after PLAY, sends the given RTP payloads
        // interleaved on channel 0 (the last one of each round with the marker) until the driver hangs up.
        private static TcpListener RtspCamera(string sdp, byte[][] frame, List<string> requests)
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
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += (ushort)frame.Length)
                            {
                                bytes = frame.SelectMany((payload, i) => Rtp((ushort)(seq + i), i == frame.Length - 1, payload)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Starts the driver as the channel does, waits for its first frame and stops it; the test ends only when the
        // driver's worker has ended.
        private static Gardalor.Frames.RawFrame FirstFrame(CameraStreamBase driver)
        {
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames) return frames[0];
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
            }
        }

        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        [Fact]
        public void CgiRtspSubStreamReadsItsRtspPortFromTheConfigPageAndAsksForTheChosenResolution()
        {
            var requests = new List<string>();
            var rtsp = RtspCamera(Mpeg4Sdp, new[] { Vop }, requests);
            var http = HttpCamera("Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
            try
            {
                var driver = CreateStream("CameraStreaming.CgiRtspSubStream", "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    new Dictionary<int, ExternalNetworkPortInfo>(),
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4, VideoResolution = new System.Drawing.Size(640, 480) });
                Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(FirstFrame(driver));

                lock (requests)
                {
                    Assert.StartsWith("GET /config.cgi?action=list&group=Network.RTSP.Port HTTP/1.1", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4/media\.amp\?resolution=640x480 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
            }
            finally
            {
                http.Stop();
                rtsp.Stop();
            }
        }

        [Fact]
        public void LoginSessionConnectionLogsInForASessionThatItsRtspPathCarriesAndLogsOutAtTheStop()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = RtspCamera(sdp, new[] { Sps, Pps, Idr }, requests);
            var http = HttpCamera("<html>sessionID=4711</html>", requests);
            try
            {
                var driver = CreateStream("CameraStreaming.LoginSessionConnection", "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(FirstFrame(driver));

                lock (requests)
                {
                    Assert.StartsWith("POST /login.cs ", requests[0]);
                    Assert.EndsWith("action=login&userName=admin&password=secret", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/StreamingSetting\?version=1\.0&sessionID=4711&action=getRTSPStream&ChannelID=1&ChannelName=Channel1&EncoderPort=0 ",
                        requests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.StartsWith("GET /logout.cs?sessionID=4711&action=logout ", requests.Last(r => r.StartsWith("GET")));
                }
            }
            finally
            {
                http.Stop();
                rtsp.Stop();
            }
        }

        [Fact]
        public void RtspStreamDriverPutsTheBase64CredentialsIntoTheH264PathOfTheExtraStream()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = RtspCamera(sdp, new[] { Sps, Pps, Idr }, requests);
            try
            {
                // The driver's RTSP port is the fixed 554; the channel's port setting for 554 points it at the stand-in.
                var driver = CreateStream("CameraStreaming.RtspStreamDriver", "127.0.0.1",
                    new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    new SubStreamParameters(StreamTypes.Extra) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(FirstFrame(driver));

                lock (requests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264-2&basic_auth=YWRtaW46c2VjcmV0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // Each driver asks for its main stream's path (H.264, profile "H.264", no sound) on its RTSP port and hands on the
        // key frame. Drivers that read the port from the camera get it from the pages given ({0} is the RTSP port); the
        // others' fixed 554 is mapped to the stand-in's port as a user maps it (SessionStreamProvider logs in first and
        // asks for the path under the session id of the login's answer).
        [Theory]
        [InlineData(typeof(DefaultSubStream2), "/cgi-bin/cmd/system?user=admin&pwd=secret&V2_PORT_RTSP", "V2_PORT_RTSP='{0}'", null, null, "/stream1")]
        [InlineData(typeof(WiseNetStreamSource), "/stw-cgi/network.cgi?msubmenu=rtsp&action=view", "Port={0}",
            "/stw-cgi/media.cgi?msubmenu=videoprofile&action=view", "Profile.1.Name=MJPEG\r\nProfile.1.EncodingType=MJPEG\r\nProfile.1.Resolution=640x480\r\n" +
            "Profile.2.Name=H.264\r\nProfile.2.EncodingType=H264\r\nProfile.2.Resolution=1920x1080\r\n", "/profile2/media.smp")]
        [InlineData(typeof(LtvStreamProvider), "/ini.htm?rtspport", "rtspport={0}", "/ini.htm?softwareversion", "softwareversion=IPC_v4.3.0", "/Streaming/channels/1")]
        [InlineData(typeof(BoschRtspSubStream), null, null, null, null, "/?h26x=4&inst=1")]
        [InlineData(typeof(StreamTypePathProvider), null, null, null, null, "/main")]
        [InlineData(typeof(H264Stream), null, null, null, null, "/mobotix.h264")]
        [InlineData(typeof(SessionStreamProvider), null, null, "/login.cs", "sessionID=42",
            "/StreamingSetting?version=1.0&sessionID=42&action=getRTSPStream&ChannelID=1&ChannelName=Channel1&EncoderPort=0")]
        public void RtspDriverAsksForItsPathOnItsPortAndHandsOnTheKeyFrame(Type driverType, string portPage, string portAnswer,
            string otherPage, string otherAnswer, string path)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>();
            if (portPage != null)
                pages[portPage] = string.Format(portAnswer, rtspPort);
            if (otherPage != null)
                pages[otherPage] = otherAnswer;
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-frame-provider-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo>();
                if (portPage == null)
                    ports[554] = new ExternalNetworkPortInfo(rtspPort, true);
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, Profile = "H.264" };
                var driver = (CameraStreamBase)Activator.CreateInstance(driverType, conParams, subParams);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (webRequests)
                    if (portPage != null)
                        Assert.Contains("GET " + portPage, webRequests);
                lock (rtspRequests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + Regex.Escape(path) + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The camera's data channel: each request read (the login, then the keep-alive command) is answered.
        internal static TcpListener DataChannel()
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
                        var buffer = new byte[1024];
                        while (stream.Read(buffer, 0, buffer.Length) > 0)
                            stream.Write(new byte[32], 0, 32);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Theory]
        [InlineData(typeof(MideDor.HttpPortDiscoveryStream), "/", "H264", typeof(Gardalor.Frames.Video.RawH264IFrame))]
        [InlineData(typeof(MideDor.RawDataCameraStream), "", "JPEG", typeof(Gardalor.Frames.Video.RawMJPEGFrame))]
        public void DriverLearnsItsPortsOpensTheDataChannelAndStreamsTheKeyFrame(Type driverType, string path, string codec, Type frameType)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 " + codec + "/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var payload = codec == "H264" ? new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }
                : new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x04, 0x01, 0x02, 0xFF, 0xD9 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, payload, rtspRequests);
            var data = DataChannel();
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string> { { "/cgi-bin/ServerInfo.cgi", "cam;1;" + rtspPort + ";" + ((IPEndPoint)data.LocalEndpoint).Port } };
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-frame-provider-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(driverType, conParams, new SubStreamParameters(StreamTypes.Main));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType(frameType, frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + path + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                data.Stop();
                web.Stop();
            }
        }

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // MacroscopPlugin20's H.264 stream (and GeoVision's, JVC's JPEG one beside it): the RTSP port read off the camera's
        // parameter page, the main stream's path "/h264_2".
        [Fact]
        public void H264FrameProvider5AsksTheCameraForItsRtspPortAndStreamsTheMainPath()
        {
            var requests = new List<string>();
            var rtsp = RtspCamera(H264Sdp, new[] { Sps, Pps, Idr }, requests);
            var http = ActiPluginTests.HttpCamera(line => "Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
            try
            {
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("MideDor.H264FrameProvider5", true),
                    ActiPluginTests.Camera(((IPEndPoint)http.LocalEndpoint).Port),
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(FirstFrame(driver));

                lock (requests)
                {
                    Assert.Equal("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port HTTP/1.1", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264_2 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
            }
            finally
            {
                http.Stop();
                rtsp.Stop();
            }
        }

        // Mp4RtspSubStream (an RTSP-MPEG4 stream on the built RtspFrameProvider): its RTSP port read from the camera's
        // parameter list (root.General.Network.RTSP.R0.Port), then /video.mp4 asked for on it.
        [Fact]
        public void Mp4RtspSubStreamAsksTheCameraForItsRtspPort()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var requests = new List<string>();
            var camera = HanwhaPluginTests.HttpCamera(path => "root.General.Network.RTSP.R0.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\n", requests);
            try
            {
                var driver = new Mp4RtspSubStream(HanwhaPluginTests.Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/operator/param?action=list&group=Layout", requests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/video\.mp4 ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                rtsp.Stop();
            }
        }

        // RTSP drivers of the plug-ins CiscoCameraPlugin, MacroscopPlugin19, MacroscopPlugin11 and Truen.cs
        // (SimpleRtspProvider is named by no plug-in), started on their own as a channel starts them, with the plug-in
        // host's log of their own: each asks the camera for its main stream's path (no sound) on the channel's RTSP
        // port and hands on the H.264 key frame.
        [Theory]
        [InlineData(typeof(SavStreamProvider), "/img/h264video.sav")]
        [InlineData(typeof(RtspStreamSource4), "/profile1")]
        [InlineData(typeof(PanasonicIProRtspStream), "/MediaInput/h264/stream_1")]
        [InlineData(typeof(UnicStreamProvider), "/video1")]
        [InlineData(typeof(SimpleRtspProvider), "/main")]
        public void RtspDriverAsksForItsMainStreamPathAndHandsOnTheKeyFrame(Type driverType, string path)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, UbiquitiPluginTests.StapA, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-frame-provider-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret",
                    false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                    null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(driverType, conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void CameraConfigTakesTheAdditionalStreamsPathFromTheSecondAccessName()
        {
            using (var camera = new HttpAuthenticationTests.HttpCamera(line =>
                "root.Network.RTSP.Stream1.Accessname=live.sdp\r\nroot.Network.RTSP.Stream2.Accessname=live2.sdp\r\n"))
            {
                var config = new CameraConfig(camera.Connection());

                Assert.Equal("/live2.sdp", config.GetMediaPath(StreamTypes.Extra, VideoStreamFormats.H264));
                Assert.Equal("/live.sdp", config.GetMediaPath(StreamTypes.Main, VideoStreamFormats.H264));
                lock (camera.Requests)
                    Assert.All(camera.Requests, r => Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP HTTP/1.1", r));
            }
        }

        // The RTSP driver of the SightCtrl API (RtspStreamProvider4), mapped to the channel's main video as its
        // plug-ins (CameraDevicePlugin3, BewardDevicePlugin, left out of the build) map it: before connecting it reads
        // the camera's RTSP parameters page and asks for the media path and on the port the page gives.
        [Fact]
        public void RtspStreamProvider4StreamsTheH264OfThePathAndPortTheCamerasRtspParametersGive()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var annexB = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            var units = new[] { annexB.Skip(4).Take(21), annexB.Skip(29).Take(4), annexB.Skip(36) }.Select(u => u.ToArray());
            var keyFrame = new byte[] { 0x78 }.Concat(units.SelectMany(u => new[] { (byte)(u.Length >> 8), (byte)u.Length }.Concat(u))).ToArray();
            const string page = "/cgi-bin/operator/param?action=list&group=General.Network.RTSP";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, keyFrame, rtspRequests);
            var webRequests = new List<string>();
            var web = HttpAuthenticationTests.HeaderPagesCamera(new Dictionary<string, string> { { page, string.Empty } }, webRequests, new Dictionary<string, string>
            {
                { page, "root.General.Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\nroot.General.Network.RTSP.R0.UMEDIA=live/ch00_0\r\n" },
            });
            try
            {
                IpDevicesCommon.SystemStarted = true;
                PluginFactory.GetDeviceRegistry(); // the plug-in host the streams take their memory from
                var service = new CameraService(HttpAuthenticationTests.Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port),
                    new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
                var frames = new List<NewRawFrameEventArgs>();
                service.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                service.StartStream(ChannelStreamTypes.Primary);
                var driver = service.GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspStreamProvider4>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(service.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests) Assert.Equal("GET " + page + "||", webRequests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch00_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        [Fact]
        public void RtspUrlBuilderTakesTheFixedProPathsWithoutAskingTheCameraOnAFastConnect()
        {
            var main = new RtspUrlBuilder(HttpAuthenticationTests.Camera("127.0.0.1:1"), new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, AdditionalParams = "fastconnect = true" });
            var extra = new RtspUrlBuilder(HttpAuthenticationTests.Camera("127.0.0.1:1"), new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.H264, AdditionalParams = "fastconnect=true" });

            main.LoadRtspSettings();
            extra.LoadRtspSettings();

            Assert.True(main.IsFastConnect);
            Assert.Equal("/video.pro1", main.Path());
            Assert.Equal("/video.pro2", extra.Path());
            Assert.Equal(554, main.GetServerRtspPort());
        }

        // RTSP drivers on RtspFrameProvider (their base's path and port hooks under GetMediaPath/GetTcpPort, their
        // transport lists as its connection order), started as a channel starts them with the server's plug-in host:
        // each asks the camera for its main stream's path on the channel's RTSP port and hands on the H.264 key frame.
        [Theory]
        [InlineData(typeof(MediaVideoRtspFrameProvider), "/media/video1")]
        [InlineData(typeof(MilesightRtspSource), "/")]
        [InlineData(typeof(OptimusRtspStreamProvider), "/ch01/0")]
        [InlineData(typeof(OnvifRtspUnicastConnection), "/rtsp/unicast/DefaultProfile-01")]
        [InlineData(typeof(Mp4FrameProvider), "/video.mp4")]
        public void DriverOnRtspFrameProviderAsksForItsMainStreamPathAndHandsOnTheKeyFrame(Type driverType, string path)
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                PluginFactory.GetDeviceRegistry();
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret",
                    false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                    null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(driverType, conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + System.Text.RegularExpressions.Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
