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
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part dlinkwise26, session 26): the Samsung plug-in (CameraPlugin.cs) running through the first
    // commit's own drivers that came in for the names it registers, from stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Join26DlinkHanwhaTests
    {
        private static readonly Guid Snp3120Type = new Guid("E429A978-0DD9-4BC7-813B-D628B6668BAB");
        private static readonly Guid SncC7478Type = new Guid("0491C50E-D6BC-4D70-8C6F-7EE6DD89F157");
        private static readonly Guid Dcs9xxType = new Guid("726D8A59-79C1-465B-9B3F-D7136DC978B0");
        private static readonly Guid Dcs950Type = new Guid("7C2154EC-4905-4C9F-A5D1-96698EE8430F");
        private static readonly Guid Snb3000Type = new Guid("CCD24978-D875-4A0B-92D2-5371624E1BE2");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // subclass-example.cs' H264StreamProvider6 (SNB-3000, H.264): the RTSP port from basic.cgi (Sanetron.cs'
        // StreamPathResolver), then the fixed /H264/media.smp there.
        [Fact]
        public void Snb3000H264ChannelAsksBasicCgiForTheRtspPortAndPlaysH264MediaSmp()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>
            {
                { "/", "index" },
                { "/cgi-bin/basic.cgi?action=view&msubmenu=ip", "ip_type:0\r\nrtsp_port:" + rtspPort + "\r\nhttp_port:80\r\n" }
            };
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Snb3000Type, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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
                    Assert.IsType<H264StreamProvider6>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + "/H264/media.smp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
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

        // The SNP-3120 type's motion stream (MotionEventStream3 = MotionAlarmStream.cs' class, renamed MotionAlarmStream2;
        // MideDorSubstream.cs repeats it): the camera's motion monitor held open; an 'H' report is motion in the whole
        // picture, the next other report its end.
        [Fact]
        public void Snp3120MotionStreamReportsTheMonitorsMotionAndItsEnd()
        {
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        lock (open) open.Add(client);
                        var stream = client.GetStream();
                        var head = new List<byte>();
                        while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                        {
                            int b = stream.ReadByte();
                            if (b < 0)
                                break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()).Split('\r')[0]);
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\n\r\n" +
                            "motion:H\r\nmotion:L\r\nmotion:L\r\nmotion:");
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception) { } // the test stopped the listener
                finally { lock (open) foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Snp3120Type, Ip = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsCamMDEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var events = new List<RawEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) => { lock (events) events.Add(e.Event); };
                cameraService.StartStream(ChannelStreamTypes.MdStream);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MdStream);
                try
                {
                    Assert.IsType<MotionAlarmStream2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.OfType<NoMotionDetectedDeviceEvent>().Any(); }, 10000),
                        string.Join("|", requests.ToArray()));
                    lock (events)
                    {
                        var motion = events.Where(e => e is MotionDetectedDeviceEvent || e is NoMotionDetectedDeviceEvent).ToList();
                        Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), ((MotionDetectedDeviceEvent)motion[0]).Rects.Single());
                        Assert.IsType<NoMotionDetectedDeviceEvent>(motion[1]);
                    }
                    lock (requests)
                        Assert.StartsWith("GET /cgi-bin/control.cgi?msubmenu=motion&action=monitor ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        // PtzDeviceController.cs on CgiPtzController2.cs (the SNC-C7478 type's PTZ): a continuous zoom sends ptz.cgi's
        // zoom=in and Stop the zoom's stop, on the camera's web port.
        [Fact]
        public void SncC7478PtzZoomsInThroughPtzCgiAndStopsTheZoom()
        {
            var requests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string> { { "/", "index" }, { "/ptz.cgi?zoom=in", "OK" }, { "/ptz.cgi?zoom=stop", "OK" } }, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = SncC7478Type, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.JPEG }
                };
                var ptz = ((CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef)).PtzController;
                Assert.Equal("PtzDeviceController", ptz.GetType().Name);
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                ptz.ContiniousZoomIn(50);
                ptz.Stop();
                lock (requests)
                    Assert.Equal(new[] { "GET /ptz.cgi?zoom=in", "GET /ptz.cgi?zoom=stop" }, requests.Where(r => r.Contains("ptz.cgi")).ToArray());
            }
            finally
            {
                web.Stop();
            }
        }

        // MideDorRTF.cs' H264StreamProvider8 (MacroscopPlugin36's DCS-9xx/5020L type, H.264): the camera's raw
        // /dgh264.raw cut at its start codes, the key frame handed on.
        [Fact]
        public void DcsH264ChannelStreamsTheRawH264OfDgh264Raw()
        {
            var au = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var st = c.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int b = st.ReadByte();
                            if (b < 0) break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()).Split('\r')[0]);
                        var h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                        st.Write(h, 0, h.Length);
                        st.Write(au, 0, au.Length);
                        st.Write(au, 0, au.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs9xxType, Ip = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<H264StreamProvider8>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /dgh264.raw ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }

        // MideDorRTF.cs' FennoDorAudioProvider (the same type's sound, joined part r5, session 38): the main stream's
        // sound is the GET of /audio.cgi, a 44-byte WAV header and then its PCM, handed on at the header's rate.
        [Fact]
        public void DcsSoundAsksAudioCgiAndHandsOnItsPcm()
        {
            var header = new byte[44];
            Encoding.ASCII.GetBytes("RIFF").CopyTo(header, 0);
            Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(header, 8);
            BitConverter.GetBytes((ushort)1).CopyTo(header, 20);
            BitConverter.GetBytes((ushort)1).CopyTo(header, 22);
            BitConverter.GetBytes(8000).CopyTo(header, 24);
            BitConverter.GetBytes(16000).CopyTo(header, 28);
            BitConverter.GetBytes((ushort)2).CopyTo(header, 32);
            BitConverter.GetBytes((ushort)16).CopyTo(header, 34);
            Encoding.ASCII.GetBytes("data").CopyTo(header, 36);
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var st = c.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int b = st.ReadByte();
                            if (b < 0) break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()).Split('\r')[0]);
                        var h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: audio/wav\r\nConnection: close\r\n\r\n");
                        st.Write(h, 0, h.Length);
                        st.Write(header, 0, header.Length);
                        for (byte k = 1; ; k++)
                        {
                            st.Write(Enumerable.Repeat(k, 320).ToArray(), 0, 320);
                            Thread.Sleep(20);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs9xxType, Ip = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SoundMainStream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimarySecondary);
            try
            {
                Assert.IsType<FennoDorAudioProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                    Assert.Equal(8000, Assert.IsType<Gardalor.Frames.Sound.RawPCMFrame>(frames[0].Frame).SamplesPerSecond);
                lock (requests) Assert.StartsWith("GET /audio.cgi ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }

        // MideDorRTF.cs' DLinkPtzController2 (the same type's PTZ): home and a step right are POSTed to the camera's
        // /pantiltcontrol.cgi as its single-move command (code 4 home with both 30-step distances, 5 right).
        [Fact]
        public void DcsPtzPostsHomeAndStepMovesToPanTiltControlCgi()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs9xxType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var ptz = ((CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef)).PtzController;
                Assert.IsType<DLinkPtzController2>(ptz);
                ptz.MoveToHome();
                ptz.StepMove(50, 0);
                lock (requests)
                {
                    Assert.StartsWith("POST /pantiltcontrol.cgi ", requests[0]);
                    Assert.EndsWith("\r\n\r\nPanSingleMoveDegree=30&TiltSingleMoveDegree=30&PanTiltSingleMove=4", requests[0]);
                    Assert.Matches("PanSingleMoveDegree=[1-9][0-9]*&TiltSingleMoveDegree=[0-9]+&PanTiltSingleMove=5$", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // MacroscopStreamClient.cs (MacroscopPlugin36's DCS-950, MPEG-4 over HTTP): it logs in, starts the camera's
        // session and switches its sound on with one cookie, then POSTs /goform/wv_get_video on its own socket with it.
        [Fact]
        public void Dcs950ChannelLogsInStartsTheSessionAndHandsOnItsSound()
        {
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.AcceptTcpClient();
                        lock (open) open.Add(c);
                        var st = c.GetStream();
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)st.ReadByte());
                        var text = head.ToString();
                        int at = text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                        int length = at < 0 ? 0 : int.Parse(text.Substring(at + 15, text.IndexOf('\r', at) - at - 15).Trim());
                        var body = new byte[length];
                        for (int read = 0; read < length;)
                            read += st.Read(body, read, length - read);
                        lock (requests) requests.Add(text.Split(' ')[0] + " " + text.Split(' ')[1] + " " + Encoding.ASCII.GetString(body));
                        byte[] reply;
                        if (text.Contains("/goform/wv_get_video"))
                            reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n");
                        else
                            reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                        st.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception) { } // the test stopped the listener
                finally { lock (open) foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs950Type, Ip = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MacroscopStreamClient>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 4; }, 10000), string.Join("|", requests));
                lock (requests)
                {
                    Assert.Equal(new[] { "/goform/formLogin", "/goform/wv_start", "/goform/wv_set_audio", "/goform/wv_get_video" },
                        requests.Select(r => r.Split(' ')[1]).ToArray());
                    string cookie = requests[1].Split(' ')[2];
                    Assert.StartsWith("cookie=", cookie);
                    Assert.StartsWith("POST /goform/formLogin f_CookieValue=" + cookie.Substring(7) + "&f_LOGIN=", requests[0]);
                    Assert.Equal("POST /goform/wv_get_video " + cookie, requests[3]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }
    }
}
