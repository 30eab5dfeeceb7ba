using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part devPlug33 (issues 24, 29-31, session 21): the generic ONVIF camera plug-in (006 OnvifPlugin.cs) loaded by the
    // server's plug-in host, its channel's live stream, and its archive (OnvifArchiveStream, the ONVIF replay over RTSP),
    // against Dev24vTests' stand-in ONVIF camera and an RTSP camera on 127.0.0.1 (ports 0).
    [Collection("LogFacade.LogManager")]
    public class DevPlug33Tests
    {
        private static readonly Guid OnvifCamera = new Guid("D25F9C3D-FF11-4EA3-9049-532B0F4757AB");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The plug-in registers the ONVIF type with its formats; a channel of the type made by the registry as the server
        // makes it streams the H.264 profile's RTSP URI (OnvifStreamConnection) to the key frame under the main stream.
        [Fact]
        public void ServersPluginHostRegistersTheOnvifTypeAndItsChannelStreamsTheProfilesUri()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[OnvifCamera];
            Assert.Equal("ONVIF Compatible device", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Equal(new[] { 1d }, type.ArchivePlaybackSpeeds);
            Assert.NotNull(type.GetAdditionalCapabilities);
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4, VideoStreamFormats.MPEG4_ISO }.OrderBy(f => f),
                registry.RtfrReferences[OnvifCamera].Keys.OrderBy(f => f));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, Dev24vTests.Answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "onvif", DevTypeId = OnvifCamera, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.Concat(rtspRequests)));
                    Assert.Equal("OnvifStreamConnection", driver.GetType().Name);
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }

        // A replay server: answers DESCRIBE/SETUP/PLAY and after PLAY sends the key frame in RTP packets carrying the
        // ONVIF replay header extension (0xABAC, 3 words: the NTP time of the frame, then flags) every 50 ms.
        private static TcpListener ReplayCamera(uint ntpSeconds, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // A connection whose first request is no RTSP one (a late client of another test) is closed and the next taken.
                    for (bool served = false; !served; )
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                        while (true)
                        {
                            var head = new StringBuilder();
                            for (int b; !head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0; )
                                head.Append((char)b);
                            string request = head.ToString();
                            if (!request.EndsWith("\r\n\r\n") || !(served || request.Split('\n')[0].Contains(" RTSP/")))
                                break;
                            served = true;
                            lock (requests) requests.Add(request);
                            string cseq = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = request.StartsWith("DESCRIBE") ? cseq + "Content-Type: application/sdp\r\nContent-Length: " + Sdp.Length + "\r\n\r\n" + Sdp
                                : request.StartsWith("SETUP") ? cseq + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n"
                                : cseq + "Session: 7\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                var extension = new byte[] { 0xAB, 0xAC, 0, 3, (byte)(ntpSeconds >> 24), (byte)(ntpSeconds >> 16), (byte)(ntpSeconds >> 8), (byte)ntpSeconds,
                                    0, 0, 0, 0, 0xA0, 0, 0, 0 };
                                int length = 12 + extension.Length + StapA.Length;
                                bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x90, 0x80 | 96, (byte)(seq >> 8), (byte)seq,
                                    0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(extension).Concat(StapA).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The archive made as the camera service makes an archive stream (connection, play parameters, sub-streams): it
        // finds the recording's sessions through the camera's search service (Dev24zTests' answers: 01:00-01:30 and
        // 02:00-12:00), SETUPs the replay URI's path on its port with "Require: onvif-replay", PLAYs from the asked time,
        // and stamps the key frame with the NTP time of the replay header extension.
        [Fact]
        public void OnvifArchiveReplaysTheRecordingsReplayUriStampedWithTheReplayExtensionsTime()
        {
            var frameTime = new DateTime(2024, 5, 6, 1, 10, 5, DateTimeKind.Utc);
            var rtspRequests = new List<string>();
            var rtsp = ReplayCamera((uint)(frameTime - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, rtspRequests);
            var answers = new Dictionary<string, string>(Dev24vTests.Answers)
            {
                ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr>"
                    + "</tt:Media><tt:Extension><tt:Search><tt:XAddr>{0}/onvif/search</tt:XAddr><tt:MetadataSearch>false</tt:MetadataSearch></tt:Search>"
                    + "<tt:Replay><tt:XAddr>{0}/onvif/replay</tt:XAddr></tt:Replay></tt:Extension></Capabilities></GetCapabilitiesResponse>",
                ["FindRecordings"] = "<FindRecordingsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\"><SearchToken>s1</SearchToken></FindRecordingsResponse>",
                ["GetRecordingSearchResults"] = "<GetRecordingSearchResultsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\"><ResultList><tt:SearchState>Completed</tt:SearchState>"
                    + "<tt:RecordingInformation><tt:RecordingToken>rec1</tt:RecordingToken><tt:EarliestRecording>2024-05-06T00:00:00Z</tt:EarliestRecording>"
                    + "<tt:LatestRecording>2024-05-06T12:00:00Z</tt:LatestRecording></tt:RecordingInformation></ResultList></GetRecordingSearchResultsResponse>",
                ["FindEvents"] = "<FindEventsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\"><SearchToken>s2</SearchToken></FindEventsResponse>",
                ["GetEventSearchResults"] = "<GetEventSearchResultsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\"><ResultList>"
                    + "<tt:SearchState>Completed</tt:SearchState>" + Event("2024-05-06T01:30:00Z", "false") + Event("2024-05-06T01:00:00Z", "true")
                    + Event("2024-05-06T02:00:00Z", "true") + "</ResultList></GetEventSearchResultsResponse>",
                ["GetReplayUri"] = "<GetReplayUriResponse xmlns=\"http://www.onvif.org/ver10/replay/wsdl\"><Uri>rtsp://192.168.0.13:{1}/onvif/replay/rec1</Uri></GetReplayUriResponse>",
            };
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-p33-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } };
                var asked = new DateTime(2024, 5, 6, 1, 10, 0, DateTimeKind.Utc);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraService).Assembly.GetType("OnvifArchiveStream", true), conParams,
                    new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0), subParams);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.Select(r => r.Split(' ')[0]).Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(frameTime, frames[0].TimeStamp);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                {
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/onvif/replay/rec1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("\r\nRequire: onvif-replay\r\n", rtspRequests.First(r => r.StartsWith("SETUP")));
                    Assert.Contains("\r\nRange: clock=20240506T011000", rtspRequests.First(r => r.StartsWith("PLAY")));
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }

        private static string Event(string time, string recording) =>
            "<tt:Result><tt:RecordingToken>rec1</tt:RecordingToken><tt:TrackToken>v1</tt:TrackToken><tt:Time>" + time + "</tt:Time>"
            + "<tt:Event><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">tns1:RecordingHistory/Recording/State</wsnt:Topic>"
            + "<wsnt:Message><tt:Message UtcTime=\"" + time + "\"><tt:Source><tt:SimpleItem Name=\"RecordingToken\" Value=\"rec1\"/></tt:Source>"
            + "<tt:Data><tt:SimpleItem Name=\"IsRecording\" Value=\"" + recording + "\"/></tt:Data></tt:Message></wsnt:Message></tt:Event></tt:Result>";
    }
}
