using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part samsung24, session 24): the Samsung camera plug-in that came in (CameraPlugin.cs), loaded by
    // the server's plug-in host, a channel of its Techwin type streaming from a stand-in camera on 127.0.0.1 (part
    // devRtsp's web camera, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")] // the driver logs through the host's camera log manager
    public class DevPlug108Tests
    {
        private static readonly Guid TechwinType = new Guid("E47FF3F9-F220-4A16-BCE4-637A1F4CF8AC");
        private static readonly Guid WiseNetType = new Guid("252A3565-6406-47CF-A640-E80F1BE79938");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // CameraPlugin: the host registers the Samsung types; a channel of the Techwin type in H.264 is
        // CgiCameraFrameProvider, which reads the profile of its format from /home/monitoring.cgi and the RTSP port from
        // basic.cgi, asks the camera for that profile and hands on the key frame.
        [Fact]
        public void TechwinChannelStreamsTheProfileOfItsFormatOnTheRtspPortTheCameraGives()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Samsung Techwin Old Models", registry.DevTypes[TechwinType].DevTypeBrandName + " " + registry.DevTypes[TechwinType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[WiseNetType].ContainsKey(VideoStreamFormats.H265));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>
            {
                { "/home/monitoring.cgi", "profilename[0] = \"MJPEG\"\r\nprofilename[1] = \"H.264\"\r\n" },
                { "/cgi-bin/basic.cgi?msubmenu=ip&action=view", "ip_type:0 rtsp_port:" + rtspPort + " http_port:80\r\n" }
            };
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = TechwinType, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<CgiCameraFrameProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + "/profile2/media.smp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The WiseNet archive (part samsung30: the first-commit ArchivePlaybackStream2 the plug-in maps to its archive
        // stream): the recorded profile's format and the timeline asked of a stand-in camera's stw-cgi on 127.0.0.1,
        // /recording/play.smp played (its 554 mapped to the stand-in's RTSP port) from the asked time at the asked speed;
        // the speed the camera's PLAY reply gives back (Scale) replaces the asked one, and the key frame comes out
        // stamped with the asked time.
        [Fact]
        public void WiseNetArchivePlaysFromTheAskedTimeAndKeepsTheSpeedTheCameraAccepted()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0, 5.0 }, registry.DevTypes[WiseNetType].ArchivePlaybackSpeeds);
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = ArchiveCamera(sdp, "Scale: 2.0", rtspRequests);
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(query => query.Contains("msubmenu=videoprofilepolicy") ? "Channel.0.RecordProfile=2\r\n"
                : query.Contains("msubmenu=videoprofile&") ? "Channel.0.Profile.2.EncodingType=H264\r\n"
                : query.Contains("msubmenu=date") ? "POSIXTimeZone=STWT0\r\n"
                : query.Contains("msubmenu=timeline") ? "Results.0.StartTime=2026-01-02 10:00:00\r\nResults.0.EndTime=2026-01-02 11:00:00\r\n" : "", webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = WiseNetType, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = (CameraStreamProvider)registry.ConstructCameraService(chDef);
                Type archive = cameraService.StreamClasses[ChannelStreamTypes.PrimaryArchive];
                Assert.Equal(typeof(ArchivePlaybackStream2), archive);
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var asked = new DateTime(2026, 1, 2, 10, 0, 30, DateTimeKind.Utc);
                var archiveParams = new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 4.0);
                var driver = (CameraStreamBase)Activator.CreateInstance(archive, conParams, archiveParams);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(asked, frames[0].TimeStamp);
                    }
                    Assert.Equal(2.0, archiveParams.Speed);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/recording/play.smp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("\r\nScale: 4\r\n", rtspRequests.First(r => r.StartsWith("PLAY")));
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // A camera's RTSP server on loopback that answers PLAY with the given header (the speed it plays at) and then
        // sends StapA interleaved on channel 0 every 50 ms until the driver hangs up.
        private static TcpListener ArchiveCamera(string sdp, string playHeader, List<string> requests)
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
                        stream.ReadTimeout = 10000;
                        while (true)
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0) return;
                                head.Append((char)b);
                            }
                            string request = head.ToString();
                            lock (requests) requests.Add(request);
                            string answer = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer += "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer += "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            else if (request.StartsWith("PLAY"))
                                answer += "Session: 7\r\n" + playHeader + "\r\n\r\n";
                            else
                                answer += "Session: 7\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                bytes = new byte[] { 0x24, 0, 0, (byte)(12 + StapA.Length), 0x80, 0x80 | 96, (byte)(seq >> 8), (byte)seq,
                                    0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(StapA).ToArray();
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
    }
}
