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
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part vivdlink27, session 27): D-Link and Vivotek plug-in names that were aliased to built classes of
    // other work, now run through the first commit's own drivers, from stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Join27VivotekDlinkTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static readonly Guid DcsSeries7xxxType = new Guid("239DEB40-4EC4-4E95-B055-61DBD780199C");

        // A stand-in web camera: each GET is answered by the first handler whose path its request line starts with; the
        // handler writes the whole answer and may hold the connection open.
        internal static TcpListener WebCamera(List<string> requests, Dictionary<string, Action<NetworkStream>> pages)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                {
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = stream.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    var page = pages.FirstOrDefault(p => line.StartsWith("GET " + p.Key));
                                    if (page.Value != null)
                                        page.Value(stream);
                                    else
                                        Text("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")(stream);
                                }
                            }
                            catch (Exception) { } // the client hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static Action<NetworkStream> Text(string answer)
        {
            return stream => { var bytes = Encoding.ASCII.GetBytes(answer); stream.Write(bytes, 0, bytes.Length); };
        }

        internal static Action<NetworkStream> Page(string text)
        {
            return Text("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
        }

        // A stand-in RTSP camera: answers DESCRIBE with the SDP, SETUP with interleaved channel 0, then after PLAY sends
        // the given RTP packet (interleaved, its sequence number counting up) until the client hangs up.
        internal static TcpListener RtspCamera(string sdp, byte[] rtp, List<string> requests)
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
                        while (true)
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    return;
                                head.Append((char)b);
                            }
                            string request = head.ToString();
                            lock (requests) requests.Add(request);
                            string cseq = "RTSP/1.0 200 OK\r\nCSeq: " + System.Text.RegularExpressions.Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = request.StartsWith("DESCRIBE") ? cseq + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp
                                : request.StartsWith("SETUP") ? cseq + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n"
                                : cseq + "Session: 7\r\n\r\n";
                            Text(answer)(stream);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                rtp[2] = (byte)(seq >> 8);
                                rtp[3] = (byte)seq;
                                var bytes = new byte[] { 0x24, 0, (byte)(rtp.Length >> 8), (byte)rtp.Length }.Concat(rtp).ToArray();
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

        // AudioStreamProvider6 (the NIPCA cameras' sound): the audio profile of /config/stream_info.cgi, its packets led
        // by the 0,0,1,0xF6 codec header (codec, channels, rate, bits at +28, big-endian) that picks the codec.
        [Fact]
        public void NipcaSoundChannelReadsTheAudioProfileAndDecodesByTheCodecHeader()
        {
            var requests = new List<string>();
            var payload = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();
            var header = new byte[40];
            new byte[] { 0, 0, 1, 0xF6 }.CopyTo(header, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(40)).CopyTo(header, 4);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(payload.Length)).CopyTo(header, 8);
            var codec = (ushort)MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Audio.DLink_NIPCA_AudioCodecType.MU_LAW;
            header[28] = (byte)(codec >> 8); header[29] = (byte)codec;
            header[31] = 1; // channels
            header[32] = 8000 >> 8; header[33] = 8000 & 0xFF; // sample rate
            header[35] = 8; // bits per sample
            var packet = header.Concat(payload).ToArray();
            var pages = new Dictionary<string, Action<NetworkStream>>
            {
                { "/common/info.cgi", Page("model=DCS-2132L\n") },
                { "/config/stream_info.cgi", Page("vprofilenum=1\nvprofile1=H.264\nvprofileurl1=video1.sdp\naprofilenum=1\naprofile1=G.711\naprofileurl1=/audio.cgi\n") },
                { "/audio.cgi", stream =>
                    {
                        Text("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n")(stream);
                        while (true)
                        {
                            stream.Write(packet, 0, packet.Length);
                            Thread.Sleep(20);
                        }
                    } }
            };
            var camera = WebCamera(requests, pages);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = DcsSeries7xxxType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "admin", IsSoundOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.PrimarySecondary);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimarySecondary);
                try
                {
                    Assert.Equal("AudioStreamProvider6", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        var frame = Assert.IsType<Gardalor.Frames.Sound.RawG711UFrameEx>(frames[0].Frame);
                        var data = frame.UndecodedRefData;
                        Assert.Equal(payload.Take(data.Length), data.Buffer.Skip(data.Offset).Take(data.Length));
                    }
                    lock (requests)
                        Assert.Contains("GET /audio.cgi HTTP/1.1", requests);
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
            // VivotekArchiveStream (the Vivotek types' archive): the recordings of lsctrlrec.cgi, then RTSP on the camera's 554
        // at /mod.sdp with the UTC start and end, a PLAY with Range and Speed; each frame takes the camera clock its RTP
        // header extension carries (19 bytes in: flags, then seconds since 1970 and milliseconds, big-endian).
        [Fact]
        public void VivotekArchivePlaysModSdpAndStampsFramesWithTheExtensionClock()
        {
            var asked = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            var clock = asked.AddSeconds(5).AddMilliseconds(250);
            var rtp = new byte[12 + 32 + StapA.Length];
            rtp[0] = 0x90; // version 2, header extension
            rtp[1] = 0x80 | 96;
            rtp[14] = 0; rtp[15] = 7; // 7 words of extension data
            uint seconds = (uint)(clock - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)seconds)).CopyTo(rtp, 12 + 21);
            rtp[12 + 25] = 250 >> 8; rtp[12 + 26] = 250 & 0xFF;
            StapA.CopyTo(rtp, 44);
            var rtspRequests = new List<string>();
            var rtsp = RtspCamera(Sdp, rtp, rtspRequests);
            var webRequests = new List<string>();
            var web = WebCamera(webRequests, new Dictionary<string, Action<NetworkStream>>
            {
                { "/cgi-bin/admin/lsctrlrec.cgi?cmd=getSlices", Page("<stormgr><root><slices><sliceStart>2026-01-01T11:00:00.000Z</sliceStart>" +
                    "<sliceEnd>2026-01-01T13:00:00.000Z</sliceEnd></slices></root></stormgr>") }
            });
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(VivotekPlugin.GuidSdIpFdSeries), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "root", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(chDef.Id, chDef.Ip, 1, Guid.Empty, false, false, false, false,
                    "root", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                IpDevicesCommon.SystemStarted = true;
                var driver = (CameraStreamBase)Activator.CreateInstance(cameraService.StreamClasses[ChannelStreamTypes.PrimaryArchive], conParams,
                    new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                Assert.Equal("VivotekArchiveStream", driver.GetType().Name);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(clock, frames[0].TimeStamp);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                {
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mod\.sdp\?stime=20260101_120000\.000&etime=20260101_130000\.000 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    string play = rtspRequests.First(r => r.StartsWith("PLAY"));
                    Assert.Contains("\r\nRange: clock=20260101T120000", play);
                    Assert.Contains("\r\nSpeed: 1\r\n", play);
                    Assert.Contains("\r\nUser-Agent: RTPExPlayer\r\n", play);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
