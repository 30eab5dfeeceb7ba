using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.TrackingMetadata;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using MideDor.DevCon.Beward.Models.B_Series.Video;
using Xunit;

namespace Backend.Tests
{
    // The Beward plug-in (BewardDevicePlugin.cs) loaded by the server's plug-in host, its channels made through the
    // registry as the server makes them and the Beward drivers of 006_MideDor/src, each against stand-ins on 127.0.0.1:
    // - the B-Series main stream (BewardBSeriesVideoSubStream, built as the Beward RTSP stream
    //   RtspStreamProviderPrimary) asking the RTSP port of DeviceStreamsTests' stand-in web camera and playing
    //   DevicePluginChannelTests' stand-in RTSP camera there, and its playback;
    // - the BD-series archive through BDSeriesArchiveSourceManager (on 003's ArchivePlaybackSource): the record files
    //   listed by storagemanagement.cgi, each downloaded (BewardArchiveSearch on FileDownloadPipeline,
    //   HttpFragmentSource) and read as AVI (AviFileTests' file), and the BD series' inputs;
    // - the BK (ZL_NVR) type, whose live stream is the recorder's RealMonitorSubStream, playing its archive through the
    //   recorder's DvrArchiveSubStream (ScsiPluginTests' stand-ins);
    // - the BDR recorder types: the BDR-xxV archive through ArchivePlaybackStream4, the BDR6V stream
    //   (BewardBdr6vProvider, Beward_BDR6V_CapturerCore.cs) and the BDR-xxV inputs stream
    //   (CameraStreaming.Bdr16vAlarmStream, registered as BDR16V_AlarmSubStream);
    // - the N series' motion streams, as the server starts a channel's camera motion detector (MdStream), its talk-back
    //   and outputs;
    // - the UDP device finder on 003's UdpDeviceFinderBase (on the finders' own ports, fixed by their code), the PTZ
    //   controller, the archive provider, and the B-series camera's packet, frame and frame-descriptor headers and the
    //   archive's packed frame times, each over a camera's bytes laid out as they parse them.
    [Collection("LogFacade.LogManager")]
    public class BewardPluginTests
    {
        private static readonly Guid BSeries = new Guid("9E440D53-60C5-4943-AEBF-D68FB2F2DD4D");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheBewardTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Beward B-Series, DSxxM(P), DKxxxP", types[BSeries].DevTypeBrandName + " " + types[BSeries].DevTypeModelName);
            Assert.Equal("BDRxxx", types[new Guid("F6B3849E-46F0-49B6-B9C9-0A4572321D3F")].DevTypeModelName);
            Assert.Equal("SV-series", types[new Guid("B543E615-4681-4A56-878B-6A5F9BE1E155")].DevTypeModelName);
            Assert.Equal("TFR-xxxx", types[new Guid("88ED7D37-14F4-4F51-AE4D-06C96A3D4F41")].DevTypeModelName);
        }

        // An H.264 main stream: the RTSP port asked of /cgi-bin/rtsp_cgi, then /av0_0 played there; its key frame handed on.
        [Fact]
        public void BSeriesChannelStreamsTheCamerasFirstRtspStream()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/rtsp_cgi")
                ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "beward", DevTypeId = BSeries, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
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
                Assert.IsType<RtspStreamProviderPrimary>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (rtspRequests)
                Assert.Contains("/av0_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The B-Series playback (BewardBSeriesPlaybackSubStream, on 003's ArchiveFrameSourceBase): the camera's record
        // files listed through storagemanagement.cgi, the RTSP port asked of /cgi-bin/rtsp_cgi, the main stream path with
        // the asked time played there; its key frame handed on.
        [Fact]
        public void BSeriesPlaybackPlaysTheMainPathFromTheAskedTime()
        {
            var asked = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Local).ToUniversalTime();
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(query => query.StartsWith("/cgi-bin/rtsp_cgi") ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n"
                : query.StartsWith("/cgi-bin/admin/storagemanagement.cgi?action=list") ? "A0_20260101_100000.avi 2026-01-02 10:00:00 2097152\r\n" : "", webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "beward-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("BewardBSeriesPlaybackSubStream", true),
                    conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                    Assert.Contains("/av0_0?starttime=" + asked.ToString("yyyyMMdd'T'HHmmss") + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        [Fact]
        public void BdSeriesArchiveDownloadsTheListedRecordFileAndHandsOnItsFrame()
        {
            var start = DateTime.UtcNow.Date.AddDays(-1).AddHours(10);
            var local = start.ToLocalTime();
            // One key frame (SPS, PPS, IDR), its slice padded so that the file is over the listed size's five digits.
            byte[] frame = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84 }
                .Concat(Enumerable.Repeat((byte)0xFF, 10000)).ToArray();
            byte[] file = AviFileTests.Avi(frame);
            string name = "A0_" + local.ToString("yyyyMMdd_HHmmss") + ".avi";
            string list = name + " " + start.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss") + " " + file.Length + "\r\n";
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/admin/storagemanagement.cgi?action=list") ? System.Text.Encoding.ASCII.GetBytes(list)
                : path == "/cgi-bin/admin/storagemanagement.cgi?action=download&filename=" + name ? file : new byte[0], requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bd-archive", DevTypeId = new Guid("EB0442F7-99AE-40e1-B189-55B6F8D4282D"),
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(start, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("BDSeriesArchiveSourceManager", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", CopyOf(requests)));
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    Assert.Equal(start, frames[0].Frame.TimeStamp);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                web.Stop();
            }
            var download = CopyOf(requests).First(r => r.Contains("action=download"));
            Assert.Contains("Authorization: Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("admin:secret")), download);
        }

        private static string[] CopyOf(List<string> requests)
        {
            lock (requests) return requests.ToArray();
        }

        // Beward BD-series finder: broadcasts its probe to UDP 6666 and reads the answers on 6667; an answer (ASCII, each
        // byte XOR 0xFF, then Base64) is decoded and kept whole under DiscoveryResponseKey for the plug-in's reading.
        [Fact]
        public void BewardFinderDecodesTheCamerasAnswer()
        {
            const string record = "u4aRnryQk5CN08/Configuration/CamerasParameters/_8085_8088_0_10/P08DAwMD/MAC=002107FA081B/IP=127.0.0.1/Port=80/PortRTSP=554";
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.Client.Bind(new IPEndPoint(IPAddress.Any, 6666));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] probe = camera.Receive(ref from);
                            lock (probes) probes.Add(Encoding.ASCII.GetString(probe));
                            byte[] plain = Encoding.ASCII.GetBytes(record);
                            for (int i = 0; i < plain.Length; i++)
                                plain[i] ^= 0xFF;
                            byte[] answer = Encoding.ASCII.GetBytes(Convert.ToBase64String(plain));
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, 6667));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var found = ActiPluginTests.Search(ActiPluginTests.Finder("BewardDeviceFinder"), () => { });
                lock (probes) Assert.Equal("u4aRnryQk5CN08/P08DAwMD/", probes[0]);
                Assert.Equal("127.0.0.1", found[0].IpAddress);
                Assert.Equal(record, found[0].AdditionalParameters["BewardDiscoveryResponseKey"]);
            }
        }

        [Fact]
        public void BewardOutputsAreCountedThenReadWhateverTheSpacingOfTheReply()
        {
            // The camera has two outputs; its state reply spaces the values out over lines ("output1 = 1").
            var camera = new BrinevanPluginTests.CgiCamera(target =>
                target.StartsWith("/cgi-bin/admin/param.cgi") ? "NbrOfInputs = 1\r\nNbrOfOutputs = 2\r\n" :
                target.StartsWith("/cgi-bin/io/output.cgi?check=") ? "output1 = 1\r\noutput2 : 0\r\n" : "OK");
            try
            {
                var io = new BewardDigitalIo(BrinevanPluginTests.Camera(camera.Port));
                io.Reinitialization();

                var states = io.GetOutputsStates();
                Assert.Contains("/cgi-bin/io/output.cgi?check=1,2", camera.Requests);
                Assert.Equal(new[] { 1, 0 }, states.Select(p => p.Value).ToArray());

                io.SetOutput(1, 1);
                Assert.Contains("/cgi-bin/io/output.cgi?action=2:%5C", camera.Requests); // output 2 on (a backslash), URL-escaped
            }
            finally
            {
                camera.Stop();
            }
        }

        // OutputSignalMapper (Beward N-Series outputs, made by BewardDevicePlugin): the N-Series CGI paths and its own
        // tokens, 1 = "/" (the built BewardDigitalIo sends "\" for it).
        [Fact]
        public void OutputSignalMapperSwitchesAnNSeriesOutputWithItsToken()
        {
            var requests = new List<string>();
            var camera = HanwhaPluginTests.HttpCamera(path => "OK", requests);
            try
            {
                new OutputSignalMapper(HanwhaPluginTests.Camera(camera)).SetOutput(0, 1);
                lock (requests) Assert.StartsWith("GET /cgi-bin/admin/output?action=1:/ ", requests[requests.Count - 1]);
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static ConnectionParameters Camera(string address, Dictionary<int, ExternalNetworkPortInfo> ports)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "beward-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false, "admin", "secret",
                false, false, false, false, ports, null, null, null, false, false, false);
        }

        internal static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (!Encoding.ASCII.GetString(bytes.ToArray()).EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // A camera's web server on loopback: one request a connection, answered with the text answerFor gives.
        internal static TcpListener WebCamera(Func<string, string> answerFor, List<string> requests)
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
                            var length = System.Text.RegularExpressions.Regex.Match(request, @"Content-Length: (\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < body.Length && (n = stream.Read(body, read, body.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(body);
                            lock (requests) requests.Add(request);
                            string answer = answerFor(request);
                            var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\nContent-Length: " +
                                answer.Length + "\r\n\r\n" + answer);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Beward N13xxx talk-back (AudioTransmitStream2, HTTP): the channel's loudspeaker stream switches the camera's
        // microphone parameter on, then posts each G.711 mu-law frame as one part of the camera's multipart body.
        [Fact]
        public void BewardTalkBackSwitchesTheMicrophoneOnAndPostsEachFrameAsAMultipartPart()
        {
            var requests = new List<string>();
            var web = WebCamera(request => "OK", requests);
            var camera = Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>());
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream2);
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("sound-1"))));
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 2; }, 10000));
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/operator/param?action=update&microphone=on ", requests[0]);
                    Assert.StartsWith("POST /cgi-bin/operator/transmit ", requests[1]);
                    Assert.Contains("Content-Type: multipart/form-data; boundary=--myboundary", requests[1]);
                    Assert.EndsWith("\r\n\r\n--myboundary\r\nContent-Type: audio/wav\r\nsound-1\r\n--myboundary\r\n", requests[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                web.Stop();
            }
        }

        // BewardPtzController (the PTZ of BewardDevicePlugin's B-series types): a continuous move sets the camera's pan and
        // tilt speeds, then sends the direction's command; stop, and a preset called by its one-based number.
        [Fact]
        public void BewardPtzSetsTheSpeedsBeforeTheDirectionAndCallsPresetsByTheirOneBasedNumber()
        {
            var requests = new List<string>();
            var web = WebCamera(request => "OK", requests);
            try
            {
                var ptz = new BewardPtzController(Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()));
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                ptz.ContiniousMove(40, 0);
                ptz.Stop();
                ptz.SetPresetPosition(2);
                Assert.Equal(20, ptz.GetPresetsNames().Length);
                lock (requests)
                {
                    Assert.Equal(4, requests.Count);
                    Assert.StartsWith("GET /cgi-bin/ptzsetting_cgi?action=set&user=admin&pwd=secret&HSpeed=40&VSpeed=0 ", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/ptz_cgi?action=Right&user=admin&pwd=secret ", requests[1]);
                    Assert.StartsWith("GET /cgi-bin/ptz_cgi?action=Stop&user=admin&pwd=secret ", requests[2]);
                    Assert.StartsWith("GET /cgi-bin/domecontrol_cgi?action=PresetCall&user=admin&pwd=secret&PresetNum=3 ", requests[3]);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // A password with characters that a query string reserves reaches the camera escaped in every PTZ request.
        [Fact]
        public void BewardPtzSendsAPasswordWithReservedCharactersEscaped()
        {
            var requests = new List<string>();
            var web = WebCamera(request => "OK", requests);
            try
            {
                var conParams = Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>());
                conParams.Password = "a&b#c";
                var ptz = new BewardPtzController(conParams);
                ptz.Reinitialization();
                ptz.ContiniousMove(40, 0);
                ptz.SetPresetPosition(2);
                lock (requests)
                {
                    Assert.Equal(3, requests.Count);
                    Assert.StartsWith("GET /cgi-bin/ptzsetting_cgi?action=set&user=admin&pwd=a%26b%23c&HSpeed=40&VSpeed=0 ", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/ptz_cgi?action=Right&user=admin&pwd=a%26b%23c ", requests[1]);
                    Assert.StartsWith("GET /cgi-bin/domecontrol_cgi?action=PresetCall&user=admin&pwd=a%26b%23c&PresetNum=3 ", requests[2]);
                }
            }
            finally
            {
                web.Stop();
            }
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
                            var head = new List<byte>();
                            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Add((byte)b);
                            }
                            lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()));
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

        [Fact]
        public void BewardArchiveProviderListsTheCameraRecordFilesThatOverlapTheRangeSortedByStart()
        {
            // The camera's storage list: name (start stamp, local time), stop date and time, size; one file of the day
            // before, one whose size has too few digits, and the two of the range out of order.
            string list = "A0_20260101_101000.avi 2026-01-01 10:20:00 2097152\r\n" +
                          "A0_20251231_101000.avi 2025-12-31 10:20:00 2097152\r\n" +
                          "A0_20260101_100500.avi 2026-01-01 10:06:00 1234\r\n" +
                          "A0_20260101_100000_20260101_101000.avi 2026-01-01 10:10:00 1048576\r\n";
            var requests = new List<string>();
            var camera = HttpCamera(list, requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var provider = (ArchiveFragmentProvider)Activator.CreateInstance(
                    typeof(ArchiveFragmentProvider).Assembly.GetType("BewardArchiveProvider", true), conParams);

                var start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Local).ToUniversalTime();
                var fragments = provider.GetArchiveFragments(start.AddHours(-1), start.AddHours(1));

                Assert.Equal(new[] { start, new DateTime(2026, 1, 1, 10, 10, 0, DateTimeKind.Local).ToUniversalTime() },
                    fragments.Select(f => f.StartTime));
                Assert.Equal(new[] { new DateTime(2026, 1, 1, 10, 10, 0), new DateTime(2026, 1, 1, 10, 20, 0) },
                    fragments.Select(f => f.EndTime));
                lock (requests)
                    Assert.StartsWith("GET /cgi-bin/admin/storagemanagement.cgi?action=list HTTP/1.1", requests.Single());
            }
            finally
            {
                camera.Stop();
            }
        }

        // A record file of 3 GB in the camera's storage list is listed with the other one, its size held at the
        // largest int.
        [Fact]
        public void BewardArchiveProviderListsARecordFileLargerThan2Gb()
        {
            string list = "A0_20260101_100000.avi 2026-01-01 10:10:00 3000000000\r\n" +
                          "A0_20260101_101000.avi 2026-01-01 10:20:00 2097152\r\n";
            var requests = new List<string>();
            var camera = HttpCamera(list, requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var provider = (ArchiveFragmentProvider)Activator.CreateInstance(
                    typeof(ArchiveFragmentProvider).Assembly.GetType("BewardArchiveProvider", true), conParams);

                var start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Local).ToUniversalTime();
                var fragments = provider.GetArchiveFragments(start.AddHours(-1), start.AddHours(1));

                Assert.Equal(new[] { start, new DateTime(2026, 1, 1, 10, 10, 0, DateTimeKind.Local).ToUniversalTime() },
                    fragments.Select(f => f.StartTime));
            }
            finally
            {
                camera.Stop();
            }
        }

        private static void PutInt(byte[] buffer, int index, int value)
        {
            buffer[index] = (byte)value;
            buffer[index + 1] = (byte)(value >> 8);
            buffer[index + 2] = (byte)(value >> 16);
            buffer[index + 3] = (byte)(value >> 24);
        }

        // A B-series video packet: the 16-byte packet header (the 0x4567 marker), the 12-byte frame header (channel,
        // type, sub type, data length, timestamp), the 4-byte payload length and the payload.
        private static byte[] VideoPacketBytes(int dataLength, byte[] payload)
        {
            var bytes = new byte[VideoPacket5.Size + payload.Length];
            bytes[0] = 0x67;
            bytes[1] = 0x45;
            PutInt(bytes, 4, 12 + 4 + payload.Length);
            bytes[16] = 2;
            bytes[18] = 0x0E;
            PutInt(bytes, 20, dataLength);
            PutInt(bytes, 24, 123456);
            PutInt(bytes, 28, payload.Length);
            Buffer.BlockCopy(payload, 0, bytes, 32, payload.Length);
            return bytes;
        }

        [Fact]
        public void BSeriesVideoPacket_ReadsHeadersAndPayload_DescriptorSubtractedOnTheNewerSeriesOnly()
        {
            var payload = new byte[] { 0, 0, 0, 1, 0x65 };
            var bytes = VideoPacketBytes(1032, payload);

            var packet = new VideoPacket5(bytes, 0, bytes.Length, BSeriesType.B10_29_Series);
            Assert.Equal(PacketHeader7.ProtocolMarker, packet.header.signature);
            Assert.Equal(2, packet.payloadHeader.channel);
            Assert.Equal(0x0E, packet.payloadHeader.frameType);
            Assert.Equal(123456, packet.payloadHeader.timestamp);
            Assert.Equal(1000, packet.payloadHeader.H264StreamSize);
            Assert.Equal(payload, packet.payload);

            Assert.Equal(1032, new VideoPacket5(bytes, 0, bytes.Length, BSeriesType.B9Series).payloadHeader.H264StreamSize);

            // A payload length running past the buffer is refused before the copy.
            PutInt(bytes, 28, payload.Length + 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => new VideoPacket5(bytes, 0, bytes.Length, BSeriesType.B10_29_Series));
        }

        [Fact]
        public void FrameDescriptor_ReadsTheAudioHeaderForTypeThirteen_TheRegionInfoForVideo()
        {
            var bytes = new byte[FrameDescriptor.Size];
            bytes[4] = 0x80;
            bytes[5] = 0x07;
            bytes[6] = 0x38;
            bytes[7] = 0x04;
            bytes[8] = 7;
            bytes[10] = 3;
            PutInt(bytes, 16, 4242);
            PutInt(bytes, 20, 8000);
            PutInt(bytes, 24, 99);
            PutInt(bytes, 28, 40);

            var audio = new FrameDescriptor(0x0D, bytes, 0, bytes.Length);
            Assert.Equal(1920, audio.width);
            Assert.Equal(1080, audio.height);
            Assert.Equal(99, audio.timestamp);
            Assert.Equal(40, audio.duration);
            var header = Assert.IsType<PacketHeader6>(audio.extraInfo);
            Assert.Equal(7, header.CodecId);
            Assert.Equal(3, header.ChannelNumber);
            Assert.Equal(4242, header.Timestamp);
            Assert.Equal(8000, header.SampleRate);

            Assert.IsType<ExtraInfo>(new FrameDescriptor(0x0E, bytes, 0, bytes.Length).extraInfo);
            Assert.Null(new FrameDescriptor(0x01, bytes, 0, bytes.Length).extraInfo);
        }

        [Fact]
        public void PackedDateTimeConverterPacksAndReadsTheArchivesFrameTimes()
        {
            var time = new DateTime(2021, 3, 15, 10, 20, 30);
            // 21 years after 2000 in the top six bits, then month, day, hour, minute and second.
            byte[] packed = { 0x54, 0xDE, 0xA5, 0x1E };

            Assert.Equal(packed, PackedDateTimeConverter.EncodeDateTime(time));
            Assert.Equal(time, PackedDateTimeConverter.DeserializeDateTime(new byte[] { 0xFF }.Concat(packed).ToArray(), 1));
            Assert.Equal(new byte[4], PackedDateTimeConverter.EncodeDateTime(DateTime.MinValue));
            Assert.Equal(new byte[] { 0x07, 0xE5, 3, 15, 10, 20, 30 }, PackedDateTimeConverter.SerializeDateTime(time));
            using (var buffer = PackedDateTimeConverter.EncodeDateTimeToBuffer(time, new BytesMemoryManager(1 << 10, 16)))
                Assert.Equal(packed, Enumerable.Range(0, 4).Select(i => buffer[i]).ToArray());
        }

        [Fact]
        public void PackedDateTimeConverterReadsTheFourZeroBytesOfTheEmptyTimeBackAsTheEmptyTime()
        {
            // EncodeDateTime writes DateTime.MinValue as four zero bytes, which hold no month or day.
            Assert.Equal(DateTime.MinValue, PackedDateTimeConverter.DeserializeDateTime(new byte[] { 0xFF, 0, 0, 0, 0 }, 1));
        }

        private static readonly Guid BewardBk = new Guid("3D25D7D5-A289-4C2B-965E-8F08C9E49623");

        // The recorder's files come from its mediaFileFind search; the playback path carries the asked local time.
        [Fact]
        public void BewardBkArchivePlaysTheRecordersPlaybackPath()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var start = asked.AddSeconds(-30).ToLocalTime();
            var end = asked.AddMinutes(59).AddSeconds(30).ToLocalTime();
            int pages = 0;
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var web = StandInCameras.HttpCamera(query => query.Contains("action=factory.create") && Interlocked.Exchange(ref pages, 0) >= 0 ? "result=5\r\n"
                : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                    ? "found=1\r\nitems[0].EndTime=" + end.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nitems[0].StartTime=" + start.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n"
                    : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bk-archive", DevTypeId = BewardBk, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("DvrArchiveSubStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.ToArray().Concat(rtspRequests.ToArray())));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                var local = asked.ToLocalTime();
                lock (rtspRequests)
                    Assert.Contains("/cam/playback?channel=1&starttime=" + local.Year + "_" + local.Month + "_" + local.Day + "_" + local.Hour + "_" + local.Minute + "_30&endtime=",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // Beward N13xxx/N35110: MotionStream.cs's MotionStream reads the camera's motion stream
        // /cgi-bin/admin/detection?type=motion&group=0,1,2,3,4,5 (parts split at "--myboundary") through
        // MotionDetectionHelper: a part's "mdN=on" is motion, "mdN=off" its end.
        [Fact]
        public void BewardNSeriesMotionDetectionStreamReportsTheCamerasMotionParts()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => System.Text.Encoding.ASCII.GetBytes(
                "--myboundary\r\nContent-Type: text/plain\r\n\r\nmd0=on\r\n--myboundary\r\nContent-Type: text/plain\r\n\r\nmd0=off\r\n--myboundary\r\n"), requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "beward-md", DevTypeId = new Guid("4E38AF2B-ADB7-4B8E-B300-C46FCC839EAA"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                // The type's motion detection slot (no server stream kind maps it, so the stream is run as MelradexPluginTests runs one).
                var cameraService = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
                Assert.Equal(typeof(MotionStream), cameraService.StreamClasses[ChannelStreamTypes.MotionDetection]);
                var stream = new MotionStream(channel.ExtractConnectionParameters(), channel.MainStreamSettings);
                var events = new List<object>();
                stream.EventReceived += (sender, e) =>
                {
                    if (e.Event is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e.Event is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent)
                        lock (events) events.Add(e.Event);
                };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events)
                    {
                        Assert.IsType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>(events[0]);
                        Assert.IsType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>(events[1]);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/admin/detection?type=motion&group=0,1,2,3,4,5 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The recorder's fragments come from /datasearch/getpblist; the stream registers a playback key, starts the playback
        // at the asked local time by HTTP, plays /CH0<channel-1>MPB from where the recorder put it (npt=0.000-) and, at
        // release, stops the playback and unregisters the key.
        [Fact]
        public void BdrRecorderArchivePlaysThroughArchivePlaybackStream4()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => line.Contains("/getpblist?") ? asked.AddSeconds(-30).ToLocalTime().ToString("yyyyMMddHHmmss") + ";3600\r\n"
                : line.Contains("/playback_authority_register") ? "{\"Code\":\"Ok\",\"Key\":\"K7\"}" : "{\"Code\":\"Ok\"}", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bdr-archive", DevTypeId = new Guid("077E690C-D854-4D5E-96CF-4C52D1111EA0"), ChannelNum = 2,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("ArchivePlaybackStream4", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                var local = asked.ToLocalTime();
                lock (webRequests)
                    Assert.EndsWith("KEY=K7&PBtime=" + local.Year + "/" + local.Month + "/" + local.Day + " " + local.Hour + ":" + local.Minute + ":" + local.Second,
                        webRequests.Single(r => r.StartsWith("POST /datasearch/playback_start ")));
                lock (rtspRequests)
                {
                    Assert.Contains("/CH01MPB ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("Range: npt=0.000-\r\n", rtspRequests.First(r => r.StartsWith("PLAY")));
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
            lock (webRequests)
            {
                Assert.EndsWith("KEY=K7", webRequests.Single(r => r.StartsWith("POST /datasearch/playback_stop ")));
                Assert.EndsWith("KEY=K7", webRequests.Single(r => r.StartsWith("POST /datasearch/playback_authority_unregister ")));
            }
        }

        // One BDR-6V video packet: signature 40 38, the length (payload + 32) highest byte first at 4, the channel in the
        // upper five bits of byte 14, a 64-byte header, then the payload.
        private static byte[] Bdr6vVideoPacket(int channelIndex, byte[] payload)
        {
            var packet = new byte[64 + payload.Length];
            packet[0] = 0x40;
            packet[1] = 0x38;
            int length = payload.Length + 32;
            packet[4] = (byte)(length >> 24);
            packet[5] = (byte)(length >> 16);
            packet[6] = (byte)(length >> 8);
            packet[7] = (byte)length;
            packet[14] = (byte)(channelIndex << 3);
            payload.CopyTo(packet, 64);
            return packet;
        }

        // BDRxxx (H.264): BewardBdr6vProvider logs in at /auth/login (its THREAD_ID and channel count), asks every channel
        // in one /video.vdo stream, and hands the packets of its own channel (ChannelNum 1 = index 0) to the H.264
        // assembler; channel 3's packets are not this stream's.
        [Fact]
        public void BdrRecorderChannelStreamsItsOwnChannelsPacketsThroughBewardBdr6vProvider()
        {
            byte[] idr = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            byte[] other = { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x77, 0x77 };
            byte[] slice = { 0, 0, 0, 1, 0x41, 0x9A, 0x02, 0x03 };
            var video = Bdr6vVideoPacket(2, other).Concat(Bdr6vVideoPacket(0, idr)).Concat(Bdr6vVideoPacket(2, other))
                .Concat(Bdr6vVideoPacket(0, slice)).Concat(Bdr6vVideoPacket(0, slice)).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path =>
                path.StartsWith("/auth/login") ? System.Text.Encoding.ASCII.GetBytes("<html>\r\n<p>ID=[42]</p>\r\n<p>CHANNELS=[6]</p>\r\n</html>")
                : path.StartsWith("/video.vdo") ? video
                : System.Text.Encoding.ASCII.GetBytes("Success"), requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "bdr", DevTypeId = new Guid("F6B3849E-46F0-49B6-B9C9-0A4572321D3F"), ChannelNum = 1,
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("BewardBdr6vProvider", driver.GetType().Name);
                    // The same provider serves the type's inputs and motion slots, as the plug-in maps them.
                    var slots = ((Gardalor.IpDevices.Registration.CameraService)cameraService).SubStreamTypes;
                    Assert.Equal("BewardBdr6vProvider", slots[ChannelStreamTypes.IO].Name);
                    Assert.Equal("BewardBdr6vProvider", slots[ChannelStreamTypes.MotionDetection].Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    // Its outputs controller (GardalorCameraEmulator) switches the relay by POST under
                    // the session's THREAD_ID.
                    var outputs = ((IDigitalOutputsControllerFactory)driver).CreateDigitalOutputsController();
                    outputs.Reinitialization();
                    outputs.SetOutput(0, 1);
                    lock (requests) Assert.Contains(requests, r => r.StartsWith("POST /RelayOut.set?RELAYOUT") && r.Contains("=1&THREAD_ID=42 "));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                var data = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame).UndecodedRefData;
                var bytes = data.Buffer.Skip(data.Offset).Take(data.Length).ToArray();
                Assert.Equal(new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF }, bytes.Skip(bytes.Length - 6).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /auth/login ", requests[0]);
                    Assert.Contains(requests, r => r.StartsWith("GET /video.vdo?action=live&ch1=1&ch2=1&ch3=1&ch4=1&ch5=1&ch6=1&THREAD_ID=42 "));
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // A BDRxxx login reply with its paragraphs on one line: the THREAD_ID the stream asks with is the ID paragraph's
        // alone, not the text up to the channel count's closing bracket.
        [Fact]
        public void BdrRecorderTakesTheThreadIdOfAOneLineLoginReply()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path =>
                path.StartsWith("/auth/login") ? System.Text.Encoding.ASCII.GetBytes("<html><p>ID=[42]</p><p>CHANNELS=[6]</p></html>")
                : path.StartsWith("/video.vdo") ? Bdr6vVideoPacket(0, new byte[] { 0, 0, 0, 1, 0x41, 0x9A, 0x02, 0x03 })
                : System.Text.Encoding.ASCII.GetBytes("Success"), requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "bdr", DevTypeId = new Guid("F6B3849E-46F0-49B6-B9C9-0A4572321D3F"), ChannelNum = 1,
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("GET /video.vdo")); }, 10000), string.Join("|", requests.ToArray()));
                    lock (requests) Assert.Contains(requests, r => r.StartsWith("GET /video.vdo?action=live&ch1=1&ch2=1&ch3=1&ch4=1&ch5=1&ch6=1&THREAD_ID=42 "));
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

        // The N(1xxx, 7000) and N(1xx, ..., 37210) types' motion slots (BewardNMotionSubStream/BewardNSeriesMotionSubStream)
        // run the Beward N-series motion stream, which asks the camera's motion alarms, when the server starts MdStream.
        [Theory]
        [InlineData("43CB7EA1-E072-4875-82A4-4E54E3E43FF8")]
        [InlineData("7080D50A-E824-4F06-AA48-2232F5F9C45E")]
        public void NSeriesMdStreamAsksTheCamerasMotionAlarms(string devType)
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "Success", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "n-md", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsCamMDEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var channel = new RealTimeCameraChannel(true, true) { CameraService = cameraService, ChannelId = chDef.Id, ChDef = chDef };
                CameraStreamBase driver = null;
                try
                {
                    channel.StartReceivingFrames(ChannelStreamTypes.MdStream);
                    driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MotionDetection);
                    Assert.IsType<MotionStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("GET /cgi-bin/admin/detection?type=motion")); }, 10000),
                        string.Join("|", Copy(requests)));
                }
                finally
                {
                    LiveStreamStop.Await(channel.Dispose, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The BD series' inputs slot (Beward_BD_IO_SubStream) is the Beward inputs poll, on the same param.cgi/io CGI pair as
        // the type's own outputs controller BewardDigitalIo: the inputs counted, their states asked and raised.
        [Fact]
        public void BdSeriesInputsStreamPollsTheBewardInputsCgi()
        {
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/admin/param.cgi?action=list&group=Input", "NbrOfInputs=2\r\n" },
                { "/cgi-bin/io/input.cgi?checkactive=1,2", "input1=0\r\ninput2=1\r\n" }
            }, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bd-io", DevTypeId = new Guid("EB0442F7-99AE-40e1-B189-55B6F8D4282D"),
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.IO);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
            try
            {
                Assert.IsType<CameraStreaming.InputAlarmSubStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 1; }, 10000), string.Join("|", Copy(requests)));
                lock (events) Assert.Equal(new[] { "1:0", "2:1" }, events.Take(2).Select(e => e.InputNumber + ":" + e.Level));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                web.Stop();
            }
        }

        private static string[] Copy(List<string> requests)
        {
            lock (requests)
                return requests.ToArray();
        }

        // The server starts a channel's camera motion detector as MdStream when the channel's IsCamMDEnabled is on
        // (RealTimeChannelManager.StartRtChannel); the Beward N series 13xxx type fills the camera's motion detection
        // under MotionDetection only (the name the proxy's processor gates on the same flag). The camera service runs
        // that driver (MotionStream), which asks the camera's motion alarms.
        [Fact]
        public void ServersMdStreamRunsTheMotionDetectionDriverABewardTypeRegisters()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "Success", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "n13", DevTypeId = new Guid("4E38AF2B-ADB7-4B8E-B300-C46FCC839EAA"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    IsCamMDEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var channel = new RealTimeCameraChannel(true, true) { CameraService = cameraService, ChannelId = chDef.Id, ChDef = chDef };
                CameraStreamBase driver = null;
                try
                {
                    channel.StartReceivingFrames(ChannelStreamTypes.MdStream);
                    driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MotionDetection);
                    Assert.NotNull(driver);
                    Assert.Equal("MotionStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("GET /cgi-bin/admin/detection?type=motion")); }, 10000),
                        string.Join("|", CopyOf(requests)));
                }
                finally
                {
                    LiveStreamStop.Await(channel.Dispose, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        private static readonly Guid BdrXxv = new Guid("077E690C-D854-4D5E-96CF-4C52D1111EA0");

        // The stand-in recorder: each request's head kept, the login answered with a session cookie.
        private static TcpListener Recorder(Func<string, string> answer, List<string> requests)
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
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            lock (requests) requests.Add(head.ToString());
                            string body = answer(head.ToString());
                            string cookie = head.ToString().StartsWith("POST /auth/login ") ? "Set-Cookie: session=5E55\r\n" : "";
                            var bytes = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: " + Encoding.UTF8.GetByteCount(body) +
                                "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Logged in, the stream reads the closed inputs from the recorder's config (alarmIn1 = 5: inputs 0 and 2), then polls
        // the state; the alarm mask 4 (input 2 set) comes out as the second closed input, event number 2, level 1.
        [Fact]
        public void BdrInputsStreamLogsInAndRaisesTheClosedInputTheStateSets()
        {
            var requests = new List<string>();
            var recorder = Recorder(head => head.StartsWith("GET /sysconfig.xml ")
                ? "<config><event><alarmIn1>5</alarmIn1><alarmIn2>0</alarmIn2><alarmIn3>0</alarmIn3><alarmIn4>0</alarmIn4></event></config>"
                : head.StartsWith("GET /information/sys_state_get ") ? "{\"Code\":\"0\",\"Msg\":\"\",\"Motion\":0,\"Alarm\":\"4\"}" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bdr", DevTypeId = BdrXxv, Ip = "127.0.0.1:" + ((IPEndPoint)recorder.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var events = new List<InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.IO);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
            try
            {
                Assert.IsType<CameraStreaming.Bdr16vAlarmStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.InputNumber == 2); }, 10000), string.Join("|", requests.ToArray()));
                lock (events) Assert.Equal(1, events.First(e => e.InputNumber == 2).Level);
                lock (requests)
                {
                    Assert.StartsWith("POST /auth/login ", requests[0]);
                    Assert.StartsWith("GET /sysconfig.xml ", requests[1]);
                    Assert.Contains("Cookie: session=5E55", requests[1]);
                    Assert.StartsWith("GET /information/sys_state_get ", requests[2]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                recorder.Stop();
            }
        }
    }
}
