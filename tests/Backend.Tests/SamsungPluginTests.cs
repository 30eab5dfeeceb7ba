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
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Samsung camera plug-in (CameraPlugin.cs), loaded by the server's plug-in host, running through the drivers of
    // the names it registers: channels of its Techwin, WiseNet and SNB/SNP/SNC types made from the server's registry
    // stream, move and play the archive from stand-in cameras on 127.0.0.1 (StandInCameras' web camera,
    // DevicePluginChannelTests' RTSP camera). The archive driver is the one the channel's camera service (003
    // CameraStreamProvider) makes for the archive slot the server starts (PrimaryArchive, the one ArchiveMask hands the
    // archive controller's play parameters), through the driver's (ConnectionParameters, ArchiveSubStreamParameters)
    // constructor. The WiseNet alarm inputs stream and the alarm outputs controller of 006_MideDor/src are driven
    // directly against a stand-in camera.
    [Collection("LogFacade.LogManager")]
    public class SamsungPluginTests
    {
        private static readonly Guid Snp3120Type = new Guid("E429A978-0DD9-4BC7-813B-D628B6668BAB");

        private static readonly Guid SncC7478Type = new Guid("0491C50E-D6BC-4D70-8C6F-7EE6DD89F157");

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
            var web = StandInCameras.WebCamera(pages, webRequests);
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
            var web = StandInCameras.WebCamera(new Dictionary<string, string> { { "/", "index" }, { "/ptz.cgi?zoom=in", "OK" }, { "/ptz.cgi?zoom=stop", "OK" } }, requests);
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

        internal static CameraStreamBase MakeArchiveDriver(string devTypeId)
        {
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(devTypeId), Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            return service.CreateStream(service.StreamClasses[ChannelStreamTypes.PrimaryArchive], ChannelStreamTypes.PrimaryArchive);
        }

        // The archive slot the plug-ins name (Samsung "Archive", Vivotek "Primary_Archive_Playback") is the server's
        // PrimaryArchive slot (not MainArchiveStream, which is no archive slot): the camera service makes the archive
        // driver there.
        [Fact]
        public void SamsungWiseNetAndVivotekMakeTheirArchiveDriverOnTheArchiveSlot()
        {
            Assert.IsType<ArchivePlaybackStream2>(MakeArchiveDriver("252A3565-6406-47CF-A640-E80F1BE79938"));
            Assert.IsType<VivotekArchiveStream>(MakeArchiveDriver("48B914FC-5EAE-4904-818B-6DC20906979A"));
        }

        private static readonly Guid TechwinType = new Guid("E47FF3F9-F220-4A16-BCE4-637A1F4CF8AC");

        private static readonly Guid WiseNetType = new Guid("252A3565-6406-47CF-A640-E80F1BE79938");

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
            var web = StandInCameras.WebCamera(pages, webRequests);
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

        // The SNB-500x camera service's capabilities (ProfileCapabilityReader): the profile names of /home/monitoring.cgi,
        // the same on a second reading, each reading handing back the caller's state.
        [Fact]
        public void Snb500xCapabilitiesListTheProfilesOnceOnEveryReadingAndKeepTheCallersState()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(new Dictionary<string, string>
            {
                { "/home/monitoring.cgi", "profilename[0] = \"MJPEG\"\r\nprofilename[1] = \"H.264\"\r\n" }
            }, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("F8150189-CD21-4288-BD2E-4FAAC9427503"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = (CameraStreamProvider)registry.ConstructCameraService(chDef);
                try
                {
                    foreach (var state in new object[] { "first", "second" })
                    {
                        IAsyncResult pending = cameraService.BeginGetCapabilities(null, state);
                        DeviceCapabilities capabilities = cameraService.EndGetCapabilities(pending);
                        Assert.Same(state, pending.AsyncState);
                        Assert.Equal(new[] { "MJPEG", "H.264" }, capabilities.StreamNames);
                    }
                }
                finally
                {
                    cameraService.Release();
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // The WiseNet archive (ArchivePlaybackStream2, which the plug-in maps to its archive stream): the recorded
        // profile's format and the timeline asked of a stand-in camera's stw-cgi on 127.0.0.1,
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
            var web = StandInCameras.HttpCamera(query => query.Contains("msubmenu=videoprofilepolicy") ? "Channel.0.RecordProfile=2\r\n"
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

        // AlarmOutputsController: the output count is the number of Type=Alarmout entries of io.cgi; output 0 is switched
        // as AlarmOutput.1, held (ManualDuration=Always); the states come from eventstatus.cgi; a reply other than OK fails.
        [Fact]
        public void AlarmOutputsControllerCountsSwitchesAndReadsTheAlarmOutputs()
        {
            var requests = new List<string>();
            bool refuse = false;
            var camera = StandInCameras.HttpCamera((line, body) =>
                line.Contains("action=view") ? "AlarmOutput.1.Type=AlarmOut\r\nAlarmOutput.2.Type=AlarmOut\r\n"
                : line.Contains("eventstatus.cgi") ? "Channel.0.Motion=False\r\nAlarmOutput.1=False\r\nAlarmOutput.2=True\r\n"
                : refuse ? "NG" : "OK", requests);
            try
            {
                var outputs = (IDigitalOutputsController)DigitalOutputsControllerTests.Create("AlarmOutputsController", DigitalOutputsControllerTests.Params(camera));
                outputs.Reinitialization();
                Assert.Equal(2, outputs.GetCapabilities().OutputsCount);
                Assert.True(outputs.GetCapabilities().OutputsStatesRequestSupported);
                outputs.SetOutput(0, 1);
                Assert.Equal(new[] { "0=0", "1=1" }, outputs.GetOutputsStates().Select(p => p.Index + "=" + p.Value).ToArray());
                Assert.Contains("GET /stw-cgi/io.cgi?msubmenu=alarmoutput&action=control&AlarmOutput.1.State=On&AlarmOutput.1.ManualDuration=Always HTTP/1.1", DigitalOutputsControllerTests.Lines(requests));
                refuse = true;
                Assert.ThrowsAny<Exception>(() => outputs.SetOutput(1, 0));
            }
            finally { camera.Stop(); }
        }

        // A channel with its inputs processed (isIOProcessingOn), addressed by the stand-in's host and port.
        private static ConnectionParameters Camera(TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "samsung-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The Samsung WiseNet inputs stream polls the camera's eventstatus.cgi and reads its "AlarmInput.n" lines with the
        // DigitalPortParser (the parser of the same page's "AlarmOutput.n" lines): input 2 raised when True.
        [Fact]
        public void SamsungWiseNetInputsStreamRaisesTheAlarmInputOfTheEventStatus()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "Channel.0.Motion=False\r\nAlarmInput.1=False\r\nAlarmInput.2=True\r\nAlarmOutput.1=False\r\n", requests);
            var stream = new MideDor.DevCon.Samsung.Cameras.WiseNet.IO.Samsung_WiseNet_AlarmSubStream(Camera(camera), new SubStreamParameters(StreamTypes.Main));
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            stream.EventReceived += (sender, args) =>
            {
                var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (ev != null) lock (events) events.Add(ev);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 1); }, 10000), string.Join("|", requests.ToArray()));
                lock (events) Assert.Contains(events, e => e.InputNumber == 2 && e.Level == 1);
                lock (events) Assert.DoesNotContain(events, e => e.InputNumber == 1 && e.Level == 1);
                lock (requests) Assert.StartsWith("GET /stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=check ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }
    }
}
