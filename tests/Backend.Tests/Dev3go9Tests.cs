using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // Devices 3 (issue 30), part dev3go (session 9): the 006 drivers of files G to O brought in this round, each asked
    // for its job against a stand-in camera on 127.0.0.1 (their plug-ins are still out, so the drivers are made as
    // their plug-ins make them).
    [Collection("LogFacade.LogManager")] // the drivers log through the host's log manager
    public class Dev3go9Tests
    {
        private static ConnectionParameters Camera(TcpListener camera)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev3go9-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A stand-in HTTP camera: answers each request (head and body, one a connection) with the body for its path.
        private static TcpListener HttpCamera(Func<string, string> answer, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            stream.ReadTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            var text = head.ToString();
                            int at = text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                            if (at >= 0)
                            {
                                int length = int.Parse(text.Substring(at + 15, text.IndexOf('\r', at) - at - 15).Trim());
                                var body = new byte[length];
                                for (int read = 0; read < length;)
                                    read += stream.Read(body, read, length - read);
                                text += Encoding.UTF8.GetString(body);
                            }
                            lock (requests) requests.Add(text);
                            string reply = answer(text.Split(' ')[1]);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n" + reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        // OutputSignalMapper (Beward N-Series outputs, made by BewardDevicePlugin): the N-Series CGI paths and its own
        // tokens, 1 = "/" (the built BewardDigitalIo sends "\" for it).
        [Fact]
        public void OutputSignalMapperSwitchesAnNSeriesOutputWithItsToken()
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => "OK", requests);
            try
            {
                new OutputSignalMapper(Camera(camera)).SetOutput(0, 1);
                lock (requests) Assert.StartsWith("GET /cgi-bin/admin/output?action=1:/ ", requests[requests.Count - 1]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // IsapiProtocolInfo (the ISAPI cameras' outputs, made by LtvCameraPlugin/CameraRegistrar.2): the output ids come
        // from /ISAPI/System/IO/outputs, an output is triggered under /ISAPI.
        [Fact]
        public void IsapiProtocolInfoTriggersTheListedOutputUnderIsapi()
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => path == "/ISAPI/System/IO/outputs"
                ? "<IOOutputPortList xmlns=\"urn:psialliance-org\"><IOOutputPort><id>7</id></IOOutputPort></IOOutputPortList>"
                : "<ResponseStatus/>", requests);
            try
            {
                var outputs = new IsapiProtocolInfo(Camera(camera));
                outputs.Reinitialization();
                outputs.SetOutput(0, 1);
                lock (requests)
                {
                    var trigger = requests[requests.Count - 1];
                    Assert.StartsWith("POST /ISAPI/System/IO/outputs/7/trigger ", trigger);
                    Assert.Contains("<outputState>high</outputState>", trigger);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // HttpPtzController5 (a PTZ camera's /cgi/ptdc.cgi): its capabilities set on reinitialization, the preset names
        // read from the camera's control page, a step scaled into the camera's 1..10 sectors.
        [Fact]
        public void HttpPtzController5ReadsThePresetNamesAndMovesBySectors()
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => path.StartsWith("/eng/admin/cam_control.cgi")
                ? "<presets><presetName>Door</presetName><presetName>Gate</presetName></presets>" : "OK", requests);
            try
            {
                var ptz = new HttpPtzController5(Camera(camera));
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().MoveToSupports);
                Assert.Equal(new[] { "Door", "Gate" }, ptz.GetPresetsNames());
                lock (requests) Assert.Contains("User-Agent: Mozilla/4.0", requests[requests.Count - 1]);
                ptz.StepMove(100, -100);
                lock (requests) Assert.Equal("GET /cgi/ptdc.cgi?command=set_relative_pos&posX=10&posY=-10 HTTP/1.1", requests[requests.Count - 1].Split('\r')[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // HanwhaCgiClient (the Hanwha cameras' RTSP port and profiles, used by HanwhaStreamUrlProvider): the port from
        // the camera's network page, 554 when the page names none.
        [Theory]
        [InlineData("Port=8554\r\nTimeout=60\r\n", 8554)]
        [InlineData("Error", 554)]
        public void HanwhaCgiClientReadsTheRtspPort(string page, int port)
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => page, requests);
            try
            {
                Assert.Equal(port, new HanwhaCgiClient(Camera(camera)).GetRtspPort());
                lock (requests) Assert.StartsWith("GET /stw-cgi/network.cgi?msubmenu=rtsp&action=view ", requests[requests.Count - 1]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // HanwhaStreamUrlProvider (the Hanwha WiseNet stream of Plugin_, on the built RtspFrameProvider): started as a
        // channel starts it, it takes the RTSP port and the path of the profile named in the channel's settings from the
        // camera's CGI pages, and hands on the H.264 key frame.
        [Fact]
        public void HanwhaStreamUrlProviderStreamsTheProfileNamedInTheChannelsSettings()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var requests = new List<string>();
            var camera = HttpCamera(path => path.StartsWith("/stw-cgi/network.cgi")
                ? "Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n"
                : "Channel.0.Profile.1.Name=MJPEG\r\nChannel.0.Profile.1.EncodingType=MJPEG\r\nChannel.0.Profile.1.Resolution=640x360\r\n" +
                  "Channel.0.Profile.3.Name=Main\r\nChannel.0.Profile.3.EncodingType=H264\r\nChannel.0.Profile.3.Resolution=1920x1080\r\n", requests);
            try
            {
                var driver = new HanwhaStreamUrlProvider(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264, Profile = "Main" });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/profile3/media\.smp ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                rtsp.Stop();
            }
        }

        // HttpFrameProvider (MideDorStreamProvider.cs, the RTSP stream of MideDor.2.2's cameras): the RTSP port and the
        // stream's path read from the camera's /cgi-bin/net.cgi page before it connects.
        [Fact]
        public void HttpFrameProviderTakesThePortAndPathFromTheCamerasNetworkPage()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var requests = new List<string>();
            var camera = HttpCamera(path => "<input name=\"rtsp_port\" value=\"" + ((IPEndPoint)rtsp.LocalEndpoint).Port +
                "\"><input name=\"/VideoInput/11\" value=\"live/main\">", requests);
            try
            {
                var driver = new HttpFrameProvider(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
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
                lock (requests) Assert.StartsWith("GET /cgi-bin/net.cgi ", requests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/main ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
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
            var camera = HttpCamera(path => "root.General.Network.RTSP.R0.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\n", requests);
            try
            {
                var driver = new Mp4RtspSubStream(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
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

        // GardalorRtspSoundProvider (sound to the camera): one long POST to /sendaudio, its headers sent on connect, then
        // the client's sound in whole 4096-byte chunks as the body.
        [Fact]
        public void GardalorRtspSoundProviderPostsTheClientsSoundToTheCamera()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string head = null;
            var body = new byte[4096];
            var received = new ManualResetEventSlim();
            var connected = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 10000;
                        var text = new StringBuilder();
                        while (!text.ToString().EndsWith("\r\n\r\n"))
                            text.Append((char)stream.ReadByte());
                        head = text.ToString();
                        connected.Set();
                        for (int read = 0; read < body.Length;)
                            read += stream.Read(body, read, body.Length - read);
                        received.Set();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var driver = new GardalorRtspSoundProvider(Camera(listener), new SubStreamParameters(StreamTypes.Main));
            driver.StartSessionInternal();
            try
            {
                Assert.True(connected.Wait(10000));
                var sound = new byte[4096];
                for (int i = 0; i < sound.Length; i++) sound[i] = (byte)i;
                driver.SendSound(new Gardalor.Frames.Sound.RawG711UFrame(new BytesMemoryManager(1024 * 1024, 64 * 1024).CreateReferencedBytesFrom(sound, 0, sound.Length)));
                Assert.True(received.Wait(10000));
                Assert.StartsWith("POST /sendaudio HTTP/1.1\r\n", head);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), head);
                Assert.Equal(sound, body);
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                listener.Stop();
            }
        }

        // OnvifAuthenticator (the ONVIF clients' binding and WS-Security set-up of OnvifDeviceContext/OnvifCapabilityProbe):
        // Text credentials travel only in the WS-Security header (HTTP authentication off), CredentialsOnly only in HTTP
        // Basic (no header).
        [Theory]
        [InlineData(ParsecPlugin.Onvif.Clients.SecurityPasswordType.Text, System.Net.AuthenticationSchemes.Anonymous, 1)]
        [InlineData(ParsecPlugin.Onvif.Clients.SecurityPasswordType.CredentialsOnly, System.Net.AuthenticationSchemes.Basic, 0)]
        public void OnvifAuthenticatorPutsTheCredentialsWhereThePasswordTypeSays(ParsecPlugin.Onvif.Clients.SecurityPasswordType type, System.Net.AuthenticationSchemes scheme, int headers)
        {
            var authenticator = new OnvifAuthenticator(new NetworkCredential("admin", "secret"), false, type);
            var transport = authenticator.CreateBinding().Elements.Find<System.ServiceModel.Channels.HttpTransportBindingElement>();
            Assert.Equal(scheme, transport.AuthenticationScheme);
            var behaviors = new System.Collections.ObjectModel.Collection<System.ServiceModel.Description.IEndpointBehavior>();
            authenticator.AddWsSecurityBehavior(behaviors);
            Assert.Equal(headers, behaviors.Count);
        }

        // MotionEventStream2 (the Truen cameras' motion stream): the camera's motion input polled, a motion event over
        // the whole frame while it is set and one end event when it clears.
        [Fact]
        public void MotionEventStream2TurnsTheCamerasMotionInputIntoEvents()
        {
            var requests = new List<string>();
            int polls = 0;
            var camera = HttpCamera(path => Interlocked.Increment(ref polls) == 1 ? "GIS_MOTION1=1 " : "GIS_MOTION1=0 ", requests);
            var events = new List<RawEvent>();
            var stream = new MotionEventStream2(Camera(camera), new SubStreamParameters(Gardalor.StreamTypes.Main));
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Exists(e => e is NoMotionDetectedDeviceEvent); }, 10000));
                lock (events)
                {
                    var motion = Assert.IsType<MotionDetectedDeviceEvent>(events.Find(e => e is MotionDetectedDeviceEvent || e is NoMotionDetectedDeviceEvent));
                    Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), Assert.Single(motion.Rects));
                }
                lock (requests) Assert.StartsWith("GET /httpapi/GetState?action=getinput&GIS_MOTION1=0 ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }
    }
}
