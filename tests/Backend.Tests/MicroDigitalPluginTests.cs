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
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The MicroDigital plug-in in its fuller version (006 NetworkCameraPlugin.cs, six types; the five-type
    // MicroDigitalPlugin.cs is left out as its repeat) loaded by the server's plug-in host, and channels made through
    // the registry as the server makes them: an MDC L channel's JPEG stream (RtspMultiFormatSource) from
    // DevicePluginChannelTests' stand-in RTSP camera; the AH recorder's reader ChannelRtspSource, whose main stream
    // runs the vendor's RtspKeepAliveSession (a GET_PARAMETER with the credential block before PLAY, the three commands
    // and the final one after it) against a stand-in recorder that answers them and then streams one JPEG picture over
    // RTP; an MDR AH4000 channel through the recorder's NvrLiveSubStream from a stand-in recorder (its web port
    // answering the stream capabilities, its RTSP port the stream). Its archive source RtspArchiveFrameProvider.cs, on
    // the built ArchiveMainStream with the plain ArchiveQueryBase2 (the duration as a <seconds> element), made as a
    // channel makes it against a web camera (time zone and SearchByTime) and an RTSP camera (its 554 mapped to the
    // stand-in's port). All stand-ins on 127.0.0.1, their ports from port 0.
    [Collection("LogFacade.LogManager")]
    public class MicroDigitalPluginTests
    {
        private static readonly Guid LSeries = new Guid("51272683-D7BA-4D19-B870-1127019E8666");

        [Fact]
        public void ServersPluginHostRegistersTheMicroDigitalTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "MDC-ixxxx, MDS-ixx, MDR-ivsxx, ixxxx", "MDC L Series", "MDC N Series", "MDR AH-xx590" },
                new[] { "AC3FF189-D190-40B0-AF4E-97EC190C326A", "51272683-D7BA-4D19-B870-1127019E8666",
                    "839E55C9-0B24-4210-BEB1-4621FB5AF3CE", "BE955966-5557-4F6C-B6D6-6A8A3631E210" }
                .Select(id => types[new Guid(id)].DevTypeModelName));
            Assert.Equal("MicroDigital", types[LSeries].DevTypeBrandName);
            var rtspPort = types[new Guid("BE955966-5557-4F6C-B6D6-6A8A3631E210")].ExternalNetworkPortDescriptors.Single();
            Assert.Equal(new object[] { 554, 5445, NetworkPortType.Rtsp }, new object[] { rtspPort.PortKey, rtspPort.DefaultPortValue, rtspPort.PortType });
        }

        // MDC L with the JPEG format: RtspMultiFormatSource plays /jpeg over RTSP (TCP) on the channel's RTSP port.
        [Fact]
        public void LSeriesChannelStreamsTheJpegPictureFromTheCamerasRtspPort()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, picture, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = LSeries, Ip = "127.0.0.1", Login = "root", Password = "root",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<RtspMultiFormatSource>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/jpeg ", requests.First(r => r.StartsWith("DESCRIBE")));
        }

        private static readonly Guid AhSeries = new Guid("BE955966-5557-4F6C-B6D6-6A8A3631E210");

        // One RTSP request: the head up to the blank line, then as many body bytes as its Content-Length says.
        private static byte[] ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !(bytes[bytes.Count - 4] == 13 && bytes[bytes.Count - 3] == 10 && bytes[bytes.Count - 2] == 13 && bytes[bytes.Count - 1] == 10))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            var length = Regex.Match(Encoding.ASCII.GetString(bytes.ToArray()), @"Content-Length: (\d+)");
            for (int left = length.Success ? int.Parse(length.Groups[1].Value) : 0; left > 0; left--)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return bytes.ToArray();
        }

        private static TcpListener AhRecorder(string sdp, byte[] payload, List<byte[]> requests)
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
                        int getParameters = 0;
                        byte[] request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string text = Encoding.ASCII.GetString(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(text, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (text.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (text.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            // The recorder streams once the last of the session's five GET_PARAMETER commands is answered.
                            if (text.StartsWith("GET_PARAMETER") && ++getParameters == 5)
                            {
                                for (ushort seq = 1; ; seq++)
                                {
                                    int length = 12 + payload.Length;
                                    bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, 0x80 | 96, (byte)(seq >> 8), (byte)seq,
                                        0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
                                    stream.Write(bytes, 0, bytes.Length);
                                    Thread.Sleep(50);
                                }
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void AhRecordersMainStreamSendsTheKeepAliveCommandsAndPlaysTheChannel()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var requests = new List<byte[]>();
            var recorder = AhRecorder(sdp, picture, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ah", DevTypeId = AhSeries, ChannelNum = 3, Ip = "127.0.0.1", Login = "root", Password = "pass",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)recorder.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<ChannelRtspSource>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                    string.Join("|", requests.ToArray().Select(r => Encoding.ASCII.GetString(r))));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                recorder.Stop();
            }
            byte[][] sent;
            lock (requests) sent = requests.ToArray();
            var texts = sent.Select(r => Encoding.ASCII.GetString(r)).ToArray();
            // Channel 3 is the recorder's channel 2 (counted from 0), the main stream's path.
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/Live/Channel=2 ", texts.First(t => t.StartsWith("DESCRIBE")));
            Assert.Equal(new[] { "GET_PARAMETER", "PLAY", "GET_PARAMETER", "GET_PARAMETER", "GET_PARAMETER", "GET_PARAMETER" },
                texts.SkipWhile(t => !t.StartsWith("SETUP")).Skip(1).Select(t => t.Split(' ')[0]).ToArray());
            // The first command is the authorisation block: "UMSC", and at its 12th byte the session number (4 bytes)
            // followed by the login.
            var auth = sent[Array.FindIndex(texts, t => t.StartsWith("GET_PARAMETER"))];
            int body = texts.First(t => t.StartsWith("GET_PARAMETER")).IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
            Assert.Equal("UMSC", Encoding.ASCII.GetString(auth, body, 4));
            Assert.Equal("root", Encoding.ASCII.GetString(auth, body + 16, 4));
            Assert.Contains("Session: 7", texts.First(t => t.StartsWith("GET_PARAMETER")));
        }

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void RtspArchiveFrameProviderPlaysTheWindowItsPlainTimeSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(target => target.StartsWith("/GetDateAndTime")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT+00:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\">" +
                  asked.AddSeconds(-30).ToString("yyyy-MM-dd HH:mm:ss") + "</starttime><seconds type=\"uint32\">3600</seconds></item></searchResult></config>",
                webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "micro-digital-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var driver = new RtspArchiveFrameProvider(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.ToArray().Concat(rtspRequests.ToArray())));
                    lock (frames) Assert.Equal(asked, frames[0].TimeStamp);
                    lock (rtspRequests)
                        Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/chID=1&date=" + asked.ToString("yyyy-MM-dd") +
                            "&time=10:00:30&timelen=3570&streamType=main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        private static readonly Guid Ah4000 = new Guid(NetworkCameraPlugin.Ah4000Guid);

        // The host keeps the fuller version under the plug-in's id; its M series is registered by the Uniview registrar
        // (a camera service, not discovery alone) and Initialize goes on to the AH4000 registered after it.
        [Fact]
        public void ServersPluginHostRegistersTheSixMicroDigitalTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<NetworkCameraPlugin>(registry.Plugins.Single(p => p.Id == new Guid("541A15D5-ADF9-407D-B1F8-821582D360CC")));
            Assert.Equal(NetworkCameraPlugin.ModelNamesByGuid.Values.OrderBy(n => n),
                NetworkCameraPlugin.ModelNamesByGuid.Keys.Select(id => registry.DevTypes[id].DevTypeModelName).OrderBy(n => n));
            Assert.NotNull(registry.DevTypes[new Guid(NetworkCameraPlugin.MSeriesGuid)].GetCameraService);
            Assert.Equal(DeviceStorageType.OnDevice, registry.DevTypes[Ah4000].StorageType);
        }

        // AH4000 with the JPEG main stream: the path comes from the recorder's /GetStreamCaps/{channel} answer (one URL a
        // line), the RTSP stream from the channel's port 554; the service's archive is the recorder's fragment search and
        // RTSP playback.
        [Fact]
        public void Ah4000ChannelStreamsThePathTheRecordersStreamCapsName()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var requests = new List<string>();
            var webRequests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, picture, requests);
            var web = StandInCameras.HttpCamera((line, body) =>
                "<config>\r\n<streamCaps>\r\n<url><![CDATA[rtsp://127.0.0.1:554/live/ch2main]]></url>\r\n<url><![CDATA[rtsp://127.0.0.1:554/live/ch2sub]]></url>\r\n</streamCaps>\r\n</config>",
                webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ah4000", DevTypeId = Ah4000, ChannelNum = 2,
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var service = (CameraService)cameraService;
                Assert.IsType<MideDorArchiveSourceProvider>(service.ArchiveProvider);
                Assert.Equal(typeof(RtspArchiveFrameProvider), service.StreamClasses[ChannelStreamTypes.PrimaryArchive]);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<NvrLiveSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /GetStreamCaps/2 ", webRequests.First());
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch2main ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                web.Stop();
            }
        }

        // The recorder's stream capabilities on one line: each CDATA section is its own URL, the main stream's path the
        // first one's and the alternative stream's the second one's.
        [Fact]
        public void StreamCapsOnOneLineGiveEachStreamItsOwnPath()
        {
            const string caps = "<config><streamCaps><url><![CDATA[rtsp://127.0.0.1:554/live/ch2main]]></url><url><![CDATA[rtsp://127.0.0.1:554/live/ch2sub]]></url></streamCaps></config>";
            string path;
            Assert.True(NvrMediaPathResolver.TryParseMediaPath(caps, StreamTypes.Main, out path));
            Assert.Equal("/live/ch2main", path);
            Assert.True(NvrMediaPathResolver.TryParseMediaPath(caps, StreamTypes.AltStream, out path));
            Assert.Equal("/live/ch2sub", path);
        }
    }
}
