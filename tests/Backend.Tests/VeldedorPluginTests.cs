using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.Analysts.Events;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using MideDor.DevCon.ConceptSmokeScreen.IO;
using Xunit;

namespace Backend.Tests
{
    // The VeldeDor (ISAPI) devices. The VeldeDor plug-in (VeldedorPlugin.cs, FE571283-...) loaded by the server's plug-in
    // host with its eight types; a channel of its DS-2DF5284 speed dome made through the registry as the server makes it,
    // against stand-ins on 127.0.0.1 (a stand-in web camera, DevicePluginChannelTests' RTSP camera). The drivers of the
    // plug-in and of the ISAPI registrar's closure (006 CameraRegistrar.2.cs), made directly as their plug-ins make them,
    // each against a stand-in camera on 127.0.0.1: the camera's sound output connection (OutputSoundClient on
    // AudioOutputConnection) and its loudspeaker stream (on AudioStreamBase, the base of the 006 talk-back streams,
    // on 003's SoundQueueStreamBase, driven as a CameraService's SendSound drives it); the alarm/event streams
    // whose EventStreamBase is 003's HttpStreamProviderBase (the camera's multipart alert stream opened with
    // HttpStreamClient, cut by HttpMultipartParser); the ISAPI outputs; the ITC plate detector of the plate analyst
    // (PlateRecognitionProvider.cs with UzisProtocol.cs's AlertParser) and the iDS-TCM's plate stream.
    [Collection("LogFacade.LogManager")]
    public class VeldedorPluginTests
    {
        private static ConnectionParameters Camera(TcpListener listener)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
        }

        // The VeldeDor camera's sound input on loopback: each connection's PUT is kept; the first is answered with the
        // given answer, a later one with 200, after which the sound bytes written on that connection are gathered.
        private static TcpListener SoundInput(string firstAnswer, List<string> requests, MemoryStream sound, ManualResetEventSlim soundCame)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (int connection = 0; ; connection++)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = IpCardPluginTests.ReadRequest(stream);
                            if (request == null)
                                continue;
                            lock (requests) requests.Add(request);
                            var answer = Encoding.ASCII.GetBytes(connection == 0 ? firstAnswer : "HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                            if (connection == 0)
                                continue;
                            var buffer = new byte[256];
                            for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; )
                            {
                                lock (sound) sound.Write(buffer, 0, n);
                                soundCame.Set();
                            }
                        }
                    }
                }
                catch (Exception) { } // the client hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The camera asks for a Digest login: the PUT is sent again on a new connection with the answer to its challenge
        // for the audio data path, and the sound frames then written go to the camera as they are.
        [Fact]
        public void OutputSoundClientAnswersTheDigestChallengeAndSendsTheSound()
        {
            var requests = new List<string>();
            var sound = new MemoryStream();
            var soundCame = new ManualResetEventSlim();
            var camera = SoundInput("HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"4a7b\", qop=\"auth\"\r\nContent-Length: 0\r\n\r\n",
                requests, sound, soundCame);
            OutputSoundClient client = null;
            try
            {
                const string path = "/ISAPI/System/TwoWayAudio/channels/1/audioData";
                Assert.True(OutputSoundClient.TryCreateOutputSoundClient(Camera(camera), path, "VELDEDOR-HTTP/1.0",
                    new StandardTcpClientFactory(), CancellationToken.None, out client));
                var frame = new BytesMemoryManager(1024, 64).CreateReferencedBytes(4);
                Array.Copy(new byte[] { 1, 2, 3, 4 }, 0, frame.Buffer, frame.Offset, 4);
                client.WriteFrame(frame);

                Assert.True(soundCame.Wait(10000));
                Assert.True(SpinWait.SpinUntil(() => { lock (sound) return sound.Length >= 4; }, 10000));
                lock (sound) Assert.Equal(new byte[] { 1, 2, 3, 4 }, sound.ToArray());
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.StartsWith("PUT " + path + " HTTP/1.1\r\n", requests[0]);
                    Assert.DoesNotContain("Authorization:", requests[0]);
                    Assert.StartsWith("PUT " + path + " HTTP/1.1\r\n", requests[1]);
                    Assert.Matches("\r\nAuthorization: Digest username=\"admin\",.*realm=\"cam\".*nonce=\"4a7b\".*uri=\"" + path + "\"", requests[1]);
                }
            }
            finally
            {
                client?.Dispose();
                camera.Stop();
            }
        }

        // A camera that refuses the connection (403, no challenge) gets no sound client.
        [Fact]
        public void OutputSoundClientIsRefusedWhenTheCameraAnswersAnError()
        {
            var requests = new List<string>();
            var camera = SoundInput("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n", requests, new MemoryStream(), new ManualResetEventSlim());
            try
            {
                OutputSoundClient client;
                Assert.False(OutputSoundClient.TryCreateOutputSoundClient(Camera(camera), "/ISAPI/System/TwoWayAudio/channels/1/audioData",
                    "VELDEDOR-HTTP/1.0", new StandardTcpClientFactory(), CancellationToken.None, out client));
                Assert.Null(client);
                lock (requests) Assert.Single(requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        // VeldedorAudioSubStream: the ISAPI two-way channel is opened before the sound is PUT to its audioData, and
        // closed at the stop.
        [Fact]
        public void VeldedorAudioSubStreamOpensTheTwoWayChannelBeforeItsAudioDataAndClosesItAtTheStop()
        {
            const string channels = "/ISAPI/System/TwoWayAudio/channels";
            var requests = new List<string>();
            bool enabled = false;
            byte[] sound = null;
            var soundCame = new ManualResetEventSlim();
            var closed = new ManualResetEventSlim();
            var camera = ActiPluginTests.ServingCamera(stream =>
            {
                string request = BvtProtocolTests.ReadHead(stream);
                string line = request.Substring(0, request.IndexOf(" HTTP/"));
                lock (requests) requests.Add(line);
                string body = "";
                if (line == "GET " + channels)
                    body = "<TwoWayAudioChannelList><TwoWayAudioChannel><id>3</id></TwoWayAudioChannel></TwoWayAudioChannelList>";
                else if (line == "GET " + channels + "/3")
                    lock (requests) body = "<TwoWayAudioChannel><id>3</id><enabled>" + (enabled ? "true" : "false") + "</enabled></TwoWayAudioChannel>";
                else if (line.StartsWith("PUT " + channels + "/3/") && !line.EndsWith("/audioData"))
                    lock (requests) enabled = line.EndsWith("/open");
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                stream.Write(answer, 0, answer.Length);
                if (line == "PUT " + channels + "/3/audioData")
                {
                    sound = ActiPluginTests.Read(stream, 3);
                    soundCame.Set();
                }
                if (line == "PUT " + channels + "/3/close")
                    closed.Set();
            });
            var service = ActiPluginTests.Loudspeaker(typeof(VeldedorAudioSubStream), ActiPluginTests.Address(camera));
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(new byte[] { 4, 5, 6 })));
                Assert.True(soundCame.Wait(10000));
                Assert.Equal(new byte[] { 4, 5, 6 }, sound);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
            Assert.True(closed.Wait(10000));
            lock (requests)
            {
                Assert.Equal(new[] { "GET " + channels, "GET " + channels + "/3", "PUT " + channels + "/3/open", "PUT " + channels + "/3/audioData" },
                    requests.Take(4));
                Assert.Contains("PUT " + channels + "/3/close", requests.Skip(4));
            }
        }

        // IsapiIntrusionSubstream (the ISAPI intrusion analyst): of the alert stream's parts only XML ones are read, and
        // only a field detection with its region (0..1000 grid) becomes the camera's intrusion event, in 0..1 units.
        [Fact]
        public void IsapiIntrusionSubstreamSendsTheFieldDetectionOfTheAlertStream()
        {
            var requests = new List<string>();
            const string region = "<DetectionRegionList><DetectionRegionEntry><regionID>1</regionID><RegionCoordinatesList>" +
                "<RegionCoordinates><positionX>250</positionX><positionY>500</positionY></RegionCoordinates>" +
                "<RegionCoordinates><positionX>750</positionX><positionY>1000</positionY></RegionCoordinates>" +
                "</RegionCoordinatesList></DetectionRegionEntry></DetectionRegionList>";
            var camera = PanasonicPluginTests.Camera(requests, "-", "", "/ISAPI/Event/notification/alertStream",
                new[] { "text/plain", "<EventNotificationAlert><eventType>fielddetection</eventType>" + region + "</EventNotificationAlert>" },
                new[] { "application/xml", "<EventNotificationAlert version=\"2.0\" xmlns=\"http://www.hikvision.com/ver20/XMLSchema\"><eventType>videoloss</eventType></EventNotificationAlert>" },
                new[] { "application/xml", "<EventNotificationAlert version=\"2.0\" xmlns=\"http://www.hikvision.com/ver20/XMLSchema\"><eventType>fielddetection</eventType><eventState>active</eventState>" + region + "</EventNotificationAlert>" });
            var events = PanasonicPluginTests.Run("IsapiIntrusionSubstream", camera, e => e.OfType<CameraBuiltInIntrusionDetectionEvent>().Count() >= 2)
                .Where(e => !(e is Gardalor.IpDevices.Events.IpDeviceEvent)).ToList(); // the channel's connection events aside
            Assert.All(events, e => Assert.IsType<CameraBuiltInIntrusionDetectionEvent>(e));
            var points = ((CameraBuiltInIntrusionDetectionEvent)events[0]).GetNormalizedCoordinates();
            Assert.Equal(new[] { "0.25 0.5", "0.75 1" }, points.Select(p => p.X + " " + p.Y).ToArray());
            lock (requests) Assert.Equal("GET /ISAPI/Event/notification/alertStream HTTP/1.1", requests[0]);
        }

        // IsapiProtocolInfo (the ISAPI cameras' outputs, made by LtvCameraPlugin/CameraRegistrar.2): the output ids come
        // from /ISAPI/System/IO/outputs, an output is triggered under /ISAPI.
        [Fact]
        public void IsapiProtocolInfoTriggersTheListedOutputUnderIsapi()
        {
            var requests = new List<string>();
            var camera = HanwhaPluginTests.HttpCamera(path => path == "/ISAPI/System/IO/outputs"
                ? "<IOOutputPortList xmlns=\"urn:psialliance-org\"><IOOutputPort><id>7</id></IOOutputPort></IOOutputPortList>"
                : "<ResponseStatus/>", requests);
            try
            {
                var outputs = new IsapiProtocolInfo(HanwhaPluginTests.Camera(camera));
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

    
        [Fact]
        public void IsapiPlateDetectorRaisesTheUploadedAlertsPlateWithItsPictureInTheCamerasTimeZone()
        {
            byte[] picture = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            string alert = "<EventNotificationAlert version=\"2.0\"><eventType>ANPR</eventType><ANPR><licensePlate>A123BC77</licensePlate>" +
                           "<line>2</line><confidenceLevel>97</confidenceLevel><illegalInfo><illegalCode>0</illegalCode></illegalInfo><detectDir>1</detectDir>" +
                           "<vehicleType>vehicle</vehicleType><alarmDataType>0</alarmDataType>" +
                           "<vehicleInfo><color>white</color><speed>54</speed></vehicleInfo></ANPR><absTime>20261201103000123</absTime></EventNotificationAlert>";
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var camera = new Thread(() =>
            {
                try
                {
                    while (true)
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
                            string request = Encoding.ASCII.GetString(head.ToArray());
                            lock (requests) requests.Add(request);
                            var reply = new List<byte>();
                            if (request.StartsWith("GET /ISAPI/System/time "))
                            {
                                string time = "<Time><timeMode>NTP</timeMode><timeZone>CST-3:00:00</timeZone></Time>";
                                reply.AddRange(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + time.Length + "\r\nConnection: close\r\n\r\n" + time));
                            }
                            else
                            {
                                // The picture upload: the camera's multipart answer, the picture before its alert, then the end.
                                reply.AddRange(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/form-data; boundary=MIME_boundary\r\n\r\n" +
                                    "--MIME_boundary\r\nContent-Type: image/jpeg\r\n\r\n"));
                                reply.AddRange(picture);
                                reply.AddRange(Encoding.ASCII.GetBytes("\r\n--MIME_boundary\r\nContent-Type: application/xml\r\n\r\n" + alert + "\r\n"));
                            }
                            stream.Write(reply.ToArray(), 0, reply.Count);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true };
            camera.Start();
            try
            {
                var connection = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                // The plate's colour, type and violation texts are translated as the server's host sets it up (BasicPlugin).
                typeof(LocalizationHelper).GetMethod("Initialize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                    .Invoke(null, new object[] { Localization.LocalizationManager.Instance });
                // The detector is internal to the library: reached through its type.
                Type type = typeof(PsiaDeviceClient).Assembly.GetType("PlateRecognitionProvider", true);
                object detector = Activator.CreateInstance(type, connection, new NetworkCredential("admin", "secret"));
                var plates = new List<RawEvent>();
                type.GetEvent("PlateFound").AddEventHandler(detector, new Action<RawEvent>(plates.Add));

                Assert.True((bool)type.GetMethod("Initialize").Invoke(detector, null));
                type.GetMethod("ProcessPlates").Invoke(detector, new object[] { CancellationToken.None });
                type.GetMethod("Stop").Invoke(detector, null);

                var plate = Assert.IsType<CameraBuiltInPlateRecognitionEvent>(Assert.Single(plates));
                Assert.Equal("A123BC77", plate.PlateText);
                Assert.Equal("Upward", plate.Direction);
                Assert.Equal(2, plate.LaneNumber);
                Assert.Equal(54, plate.Speed);
                Assert.Equal(97, plate.RecognitionConfidenceLevel);
                Assert.Equal(picture, plate.PlateImage);
                // The camera's absTime is its own time (CST-3 = UTC+3).
                Assert.Equal(new DateTime(2026, 12, 1, 7, 30, 0, 123, DateTimeKind.Utc), plate.EventTime);
                lock (requests)
                    Assert.StartsWith("PUT /ISAPI/ITC/uploadPic HTTP/1.1", requests.Last());
            }
            finally
            {
                listener.Stop();
                Assert.True(camera.Join(10000));
            }
        }

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The plug-in's types (DS-N104P only an alternative id of DS-Series), and the speed dome's main stream: the PSIA
        // channel's RTSP path and port from the camera's streaming channel list, the key frame handed to the server.
        [Fact]
        public void PluginHostRegistersTheVeldedorTypesWhoseSpeedDomeStreamsItsChannel()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "DS-2xxxxxx, DS-N2xx", "DS-2DF5284-A, DS-2DF1-514,572", "DS-6701HWI", "DS-2CD636F-IVS", "HTVR-xxxxLT", "DS-Series", "iDS-TCMxxx", "DS-K1Txxxxx" },
                new[] { "D2FF6DE8-2F64-412C-AEDB-A058F1A47BB5", "218278B9-E015-44E0-B795-DF43ABF61D96", "C8D61545-C1EA-4699-A2E2-B1ECB4757FC7", "F88478AA-1558-46BF-9A9C-0147E5DD3702",
                        "FC795691-9846-4E37-AFE2-7430C2480430", "16B84238-E9EB-4A7E-BB21-BDEE7D819DDC", "E9B8F84D-1289-473F-8FC8-DCFEE4E29DA1", "C64B1D5E-2EFD-4B85-B1A2-6FB28FEC81D6" }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName == "VeldeDor" ? t.DevTypeModelName : t.DevTypeBrandName));
            Assert.Contains(new Guid("8509D0DB-88A4-4856-BD0F-99F2DD5CA1D8"), registry.DevTypes[new Guid("16B84238-E9EB-4A7E-BB21-BDEE7D819DDC")].DeviceAlternativeGuids);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"urn:psialliance-org\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "dome", DevTypeId = new Guid("218278B9-E015-44E0-B795-DF43ABF61D96"), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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
                Assert.IsType<PsiaStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/PSIA/Streaming/channels/101 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // The DS-K1T terminal's analyst stream (BuiltInAnalystSubStream) with its access-control analyst on: of the ISAPI
        // alert stream's parts only JSON ones are read, and only an access-controller event of major type 5 becomes the
        // camera's access-control event (sub type 75: the face passed).
        [Fact]
        public void TerminalAnalystStreamSendsTheAccessControllerEventOfTheAlertStream()
        {
            var requests = new List<string>();
            var camera = PanasonicPluginTests.Camera(requests, "-", "", "/ISAPI/Event/notification/alertStream",
                new[] { "application/xml", "<EventNotificationAlert><eventType>AccessControllerEvent</eventType></EventNotificationAlert>" },
                new[] { "application/json", "{\"eventType\":\"AccessControllerEvent\",\"AccessControllerEvent\":{\"majorEventType\":2,\"subEventType\":75}}" },
                new[] { "application/json", "{\"eventType\":\"AccessControllerEvent\",\"AccessControllerEvent\":{\"majorEventType\":5,\"subEventType\":75,\"employeeNoString\":\"1001\",\"name\":\"Ivan\"}}" });
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "veldedor-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false)
            {
                EnabledCameraBuiltInAnalystsSettings = new[] { new Gardalor.CameraAnalytics.Settings.CameraBuiltInAnalystSettings { Id = new AccessControlAnalystDescription().Id } }
            };
            var stream = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("BuiltInAnalystSubStream", true), conParams,
                new SubStreamParameters(StreamTypes.Main));
            var events = new List<Basic.Device.Analysts.AccessControl.CameraBuiltInAccessControlEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var ev = e.Event as Basic.Device.Analysts.AccessControl.CameraBuiltInAccessControlEvent;
                if (ev != null)
                    lock (events) events.Add(ev);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            lock (events)
                Assert.Equal((int)Basic.Device.Analysts.AccessControl.AccessControlEventType.FaceAuthenticationPassed + " 1001 Ivan",
                    events[0].EventType + " " + events[0].PersonId + " " + events[0].PersonFullName);
            lock (requests) Assert.Equal("GET /ISAPI/Event/notification/alertStream HTTP/1.1", requests[0]);
        }

        // The iDS-TCM type's analyst: TcmFrameProvider finds iDS-TCM203 in /ISAPI/System/deviceInfo and reads the picture
        // upload with the TCM alert's XML (dateTime, ANPR licensePlate/line/direction/confidenceLevel), camera time CST-3.
        [Fact]
        public void TcmCameraPlateEventComesThroughTcmFrameProvider()
        {
            byte[] picture = { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            string alert = "<EventNotificationAlert version=\"2.0\"><dateTime>2026-12-01T10:30:00+03:00</dateTime><ANPR><licensePlate> A123BC77 </licensePlate>" +
                "<line>2</line><direction>forward</direction><confidenceLevel>97</confidenceLevel></ANPR></EventNotificationAlert>";
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path == "/ISAPI/System/deviceInfo" ? System.Text.Encoding.ASCII.GetBytes("<DeviceInfo><model>iDS-TCM203-A</model></DeviceInfo>")
                : path == "/ISAPI/System/time" ? System.Text.Encoding.ASCII.GetBytes("<Time><timeMode>NTP</timeMode><timeZone>CST-3:00:00</timeZone></Time>")
                : path == "/ISAPI/ITC/uploadPic" ? System.Text.Encoding.ASCII.GetBytes("--MIME_boundary\r\nContent-Type: image/jpeg\r\n\r\n").Concat(picture)
                    .Concat(System.Text.Encoding.ASCII.GetBytes("\r\n--MIME_boundary\r\nContent-Type: application/xml\r\n\r\n" + alert + "\r\n")).ToArray()
                : new byte[0], requests);
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "tcm", DevTypeId = new Guid("E9B8F84D-1289-473F-8FC8-DCFEE4E29DA1"), Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var analystType = service.AnalystTypes.Values.Single();
            Assert.Equal("TcmFrameProvider", analystType.Name);
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(analystType, conParams, new SubStreamParameters(StreamTypes.Main));
            var plates = new List<Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent>();
            stream.EventReceived += (sender, e) => { lock (plates) if (e.Event is Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent plate) plates.Add(plate); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (plates) return plates.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            var first = plates[0];
            Assert.Equal(new object[] { "A123BC77", "forward", 2, "NON" }, new object[] { first.PlateText, first.Direction, first.LaneNumber, first.Country });
            Assert.Equal(picture, first.PlateImage);
            Assert.Equal(new DateTime(2026, 12, 1, 7, 30, 0, DateTimeKind.Utc), first.EventTime);
            lock (requests)
            {
                Assert.StartsWith("GET /ISAPI/System/deviceInfo ", requests[0]);
                Assert.Contains(requests, r => r.StartsWith("PUT /ISAPI/ITC/uploadPic "));
            }
        }

        // The TCM camera's picture upload cut off before the picture's end: the plate still comes, with no picture.
        [Fact]
        public void TcmCameraPlateEventComesWithoutAPictureWhenTheUploadedPictureIsCutOff()
        {
            string alert = "<EventNotificationAlert version=\"2.0\"><dateTime>2026-12-01T10:30:00+03:00</dateTime><ANPR><licensePlate>A123BC77</licensePlate>" +
                "<line>2</line><direction>forward</direction><confidenceLevel>97</confidenceLevel></ANPR></EventNotificationAlert>";
            var camera = StandInCameras.HttpCamera(path => path == "/ISAPI/System/deviceInfo" ? System.Text.Encoding.ASCII.GetBytes("<DeviceInfo><model>iDS-TCM203-A</model></DeviceInfo>")
                : path == "/ISAPI/System/time" ? System.Text.Encoding.ASCII.GetBytes("<Time><timeMode>NTP</timeMode><timeZone>CST-3:00:00</timeZone></Time>")
                : path == "/ISAPI/ITC/uploadPic" ? System.Text.Encoding.ASCII.GetBytes("--MIME_boundary\r\nContent-Type: image/jpeg\r\n\r\n").Concat(new byte[] { 0xFF, 0xD8, 1, 2, 3 })
                    .Concat(System.Text.Encoding.ASCII.GetBytes("\r\n--MIME_boundary\r\nContent-Type: application/xml\r\n\r\n" + alert + "\r\n")).ToArray()
                : new byte[0], new List<string>());
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "tcm", DevTypeId = new Guid("E9B8F84D-1289-473F-8FC8-DCFEE4E29DA1"), Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(service.AnalystTypes.Values.Single(), conParams, new SubStreamParameters(StreamTypes.Main));
            var plates = new List<Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent>();
            stream.EventReceived += (sender, e) => { lock (plates) if (e.Event is Basic.Device.Analysts.PlateRecognition.CameraBuiltInPlateRecognitionEvent plate) plates.Add(plate); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (plates) return plates.Count > 0; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            Assert.Equal("A123BC77", plates[0].PlateText);
            Assert.Empty(plates[0].PlateImage);
        }
    }
}
