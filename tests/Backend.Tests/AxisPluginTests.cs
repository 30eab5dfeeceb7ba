using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Basic.Exceptions;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_2xxCam.IO;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Axis cameras, each against stand-in cameras on 127.0.0.1:
    // - the Axis plug-in (AxisDevicePlugin) loaded by the server's plug-in host: its types, and channels made through
    //   the registry as the server makes them: a 2xx channel's and an M/P/Q channel's H.264 (AxisSoundStream, media.amp
    //   read over HTTP), an M/P/Q channel's JPEG (AxisMotionStream), its PTZ (AxisPtzCamera, ptz.cgi) and its sound
    //   slot (AxisAudioReceiveStream, receive.cgi singlepart with the codec off param.cgi);
    // - the Axis PTZ camera's optics (006's MideDor/OpticsSetup: zoom and focus through /axis-cgi/opticssetup.cgi) and
    //   IR light control (006's LightController) on its device command interface IStringStorage, answered with the
    //   camera's own replies, and the camera's command sender (MideDor/AxisCameraCommands);
    // - the talk-back stream AxisAudioTransmitter (on AudioStreamBase, on 003's SoundQueueStreamBase) as a channel's
    //   loudspeaker stream (a CameraService's SendSound), and the audio receive (AxisAudioReceiver on
    //   AxisAudioStreamReaderBase, its SoundFrameAssembler = 003's AudioFrameDispatcher, its multipart parser =
    //   HttpBodyChunkParser) from /axis-cgi/audio/receive.cgi's multipart sound;
    // - the helpers and drivers of 006_MideDor/src: AxisStreamingSource reading the camera's audio codec from
    //   /axis-cgi/param.cgi, the SD card archive (AxisArchiveProvider), the firmware version, the 2xx PTZ adapter, the
    //   digital outputs and input status, the RTSP H.264 stream on the built RtspFrameProvider (RtspH264Provider), and
    //   the panoramic view areas (PanoramicModeResolver). The stand-in cameras and helpers declared here serve other
    //   plug-ins' tests too.
    [Collection("LogFacade.LogManager")]
    public class AxisPluginTests
    {
        // The camera's web server on loopback: one request a connection, each request's head kept and answered with
        // the text the responder gives for its first line, with a session cookie.
        private sealed class HttpCamera : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread _thread;
            public readonly List<string> Requests = new List<string>();

            public HttpCamera(Func<string, string> responder)
            {
                _listener.Start();
                _thread = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (var client = _listener.AcceptTcpClient())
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
                                string body = responder(request.Split('\r')[0]);
                                var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nSet-Cookie: session=7A1F; path=/\r\n" +
                                    "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                                stream.Write(bytes, 0, bytes.Length);
                                lock (Requests)
                                {
                                    Requests.Add(request);
                                    Monitor.PulseAll(Requests);
                                }
                            }
                        }
                    }
                    catch (Exception) { } // the test stopped the listener
                }) { IsBackground = true };
                _thread.Start();
            }

            public ConnectionParameters Connection()
            {
                return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "root", "pass", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
            }

            public void WaitForRequests(int count)
            {
                var deadline = DateTime.UtcNow.AddSeconds(20);
                lock (Requests)
                    while (Requests.Count < count && DateTime.UtcNow < deadline)
                        Monitor.Wait(Requests, TimeSpan.FromMilliseconds(200));
            }

            public void Dispose()
            {
                _listener.Stop();
                Assert.True(_thread.Join(10000));
            }
        }

        private static string Header(string request, string name)
        {
            return request.Split(new[] { "\r\n" }, StringSplitOptions.None)
                .FirstOrDefault(l => l.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase))?.Substring(name.Length + 2);
        }

        [Fact]
        public void AxisCameraCommandsPollTheCamerasOpticsAndSendTheZoomStepWithItsSessionCookie()
        {
            // AxisCameraCommands' fire-and-forget commands read their answers into buffers of the host's memory manager.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "axis-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            using (var camera = new HttpCamera(line => line.Contains("&monitor=poll") ? "zoomPosition=\"0.50\" focusPosition=\"0.20\"" : ""))
            {
                var optics = MideDor.OpticsSetup.Create("1", new MideDor.AxisCameraCommands(camera.Connection()));
                optics.ZoomBy(50);
                camera.WaitForRequests(2);

                Assert.True(optics.SupportsZoom);
                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.StartsWith("GET /axis-cgi/opticssetup.cgi?source=1&monitor=poll HTTP/1.1", camera.Requests[0]);
                    Assert.StartsWith("GET /axis-cgi/opticssetup.cgi?source=1&azoom=0.75 HTTP/1.1", camera.Requests[1]);
                    // The commands share one cookie container; they go out without the channel's credentials.
                    Assert.Equal("session=7A1F", Header(camera.Requests[1], "Cookie"));
                    Assert.Null(Header(camera.Requests[1], "Authorization"));
                }
            }
        }

        // The camera's side of IStringStorage: the poll answered with its optics positions, every command kept in order.
        private sealed class AxisCamera : IStringStorage
        {
            public readonly List<string> Commands = new List<string>();
            public string PollReply;

            public string ReadValueOrDefault(string key, string defaultValue) { throw new NotSupportedException(); }

            public string ReadValue(string key)
            {
                Commands.Add("GET " + key);
                return key.EndsWith("&monitor=poll", StringComparison.Ordinal) ? PollReply : null;
            }

            public void WriteValue(string key, string value) { throw new NotSupportedException(); }

            public void Remove(string key) { Commands.Add("GET " + key); }

            public string PostAndRead(string url, string data) { throw new NotSupportedException(); }

            public void PostAsync(string url, string data) { throw new NotSupportedException(); }
        }

        [Fact]
        public void OpticsSetupPollsTheCameraAndStepsZoomAndFocusFromItsPositions()
        {
            var camera = new AxisCamera { PollReply = "zoomPosition=\"0.50\" focusPosition=\"0.50\"" };

            var optics = MideDor.OpticsSetup.Create("1", camera);

            Assert.True(optics.SupportsZoom);
            Assert.True(optics.SupportsFocus);
            optics.ZoomBy(50);   // [-100..100] onto [-0.5..0.5]: +0.25
            optics.ZoomBy(100);  // +0.5 from 0.75, held at the top of [0..1]
            optics.FocusBy(-100);

            const string cgi = "GET /axis-cgi/opticssetup.cgi?source=1";
            Assert.Equal(new[]
            {
                cgi + "&monitor=poll",
                cgi + "&azoom=0.75",
                cgi + "&azoom=1",
                cgi + "&afocus=0",
            }, camera.Commands);
        }

        [Fact]
        public void OpticsSetupSendsNoFocusCommandToACameraWithoutFocusPosition()
        {
            // A fixed-focus camera reports only its zoom: focus steps and autofocus send nothing.
            var camera = new AxisCamera { PollReply = "zoomPosition=\"0.25\"" };

            var optics = MideDor.OpticsSetup.Create("2", camera);
            optics.FocusBy(10);
            optics.AutoFocus();

            Assert.True(optics.SupportsZoom);
            Assert.False(optics.SupportsFocus);
            Assert.Equal(new[] { "GET /axis-cgi/opticssetup.cgi?source=2&monitor=poll" }, camera.Commands);
        }

        // H.264 as the camera sends it over HTTP: SPS, PPS and a key slice, each after a start code, then the next access
        // unit's delimiter (a unit ends where the next start code begins).
        internal static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80,
            0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20, 0, 0, 0, 1, 0x09, 0xF0
        };

        // The stand-in camera's media.amp answer: the H.264 as one part of a multipart page, as the driver's HTTP part
        // reader takes it (part headers, Content-Length).
        internal static byte[] H264Part(string path)
        {
            if (!path.StartsWith("/axis-media/media.amp"))
                return new byte[0];
            var head = System.Text.Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: video/h264\r\nContent-Length: " + AnnexB.Length + "\r\n\r\n");
            return head.Concat(AnnexB).Concat(System.Text.Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        internal static ICameraServiceProvider Channel(Guid type, int port)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis30", DevTypeId = type, Ip = "127.0.0.1:" + port, Login = "root", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
        }

        // Axis M/P/Q, H.264: AxisSoundStream asks the camera's /axis-media/media.amp?videocodec=h264 over HTTP and hands
        // the body on as an H.264 key frame.
        [Fact]
        public void AxisMpqH264ChannelReadsMediaAmpOverHttp()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(H264Part, requests);
            var cameraService = Channel(new Guid(AxisDevicePlugin.AxisMxxxxDeviceGuid), ((IPEndPoint)camera.LocalEndpoint).Port);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<AxisSoundStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", Copy(requests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            Assert.StartsWith("GET /axis-media/media.amp?videocodec=h264", Copy(requests)[0]);
        }

        internal static string[] Copy(List<string> requests)
        {
            lock (requests) return requests.ToArray();
        }

        // AxisAudioTransmitter: the POST to transmit.cgi goes out unauthenticated; a 401 read back before a frame is sent
        // makes it connect again with the Digest answer to the camera's challenge, and the sound follows that request.
        [Fact]
        public void AxisAudioTransmitterAnswersTheDigestChallengeOnANewConnectionAndSendsTheSoundThere()
        {
            var requests = new List<string>();
            byte[] sound = null;
            var soundCame = new ManualResetEventSlim();
            var camera = ActiPluginTests.ServingCamera(stream =>
            {
                string request = BvtProtocolTests.ReadHead(stream);
                lock (requests) requests.Add(request);
                if (!request.Contains("Authorization:"))
                {
                    var challenge = Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"axis\", nonce=\"n0nce\", qop=\"auth\"\r\n\r\n");
                    stream.Write(challenge, 0, challenge.Length);
                    while (stream.ReadByte() >= 0) { } // the frames sent before the challenge was read
                    return;
                }
                sound = ActiPluginTests.Read(stream, 3);
                soundCame.Set();
            });
            var service = ActiPluginTests.Loudspeaker(typeof(AxisAudioTransmitter), ActiPluginTests.Address(camera));
            try
            {
                // Frames go out until one follows the authorized request (those before the 401 was read are lost).
                for (int i = 0; i < 100 && !soundCame.Wait(100); i++)
                    service.SendSound(new RawG711UFrame(new ByteArrayReference(new byte[] { 9, 8, 7 })));
                Assert.True(soundCame.IsSet);
                Assert.Equal(new byte[] { 9, 8, 7 }, sound);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.StartsWith("POST /axis-cgi/audio/transmit.cgi HTTP/1.0\r\n", requests[0]);
                    Assert.DoesNotContain("Authorization:", requests[0]);
                    Assert.StartsWith("POST /axis-cgi/audio/transmit.cgi HTTP/1.0\r\n", requests[1]);
                    Assert.Matches("\r\nAuthorization: Digest username=\"admin\",.*realm=\"axis\".*nonce=\"n0nce\".*uri=\"/axis-cgi/audio/transmit.cgi\"", requests[1]);
                    Assert.Contains("Content-Type: audio/basic\r\n", requests[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
        }

        private static byte[] Part(string contentType, byte[] sound)
        {
            return Encoding.ASCII.GetBytes("\r\n--myboundary\r\nContent-Type: " + contentType + "\r\nContent-Length: " + sound.Length + "\r\n\r\n")
                .Concat(sound).ToArray();
        }

        // Each part's own content type picks its codec: a G.711 part comes out as one mu-law frame of its bytes, a G.726
        // part as a G.726 frame.
        [Fact]
        public void AxisAudioReceiverDeliversEachPartAsASoundFrameOfItsCodec()
        {
            var g711 = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();
            var g726 = Enumerable.Range(0, 120).Select(i => (byte)(255 - i)).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=--myboundary",
                Part("audio/basic", g711).Concat(Part("audio/G726-32", g726)).ToArray(),
                new[] { "GET /axis-cgi/audio/receive.cgi?httptype=multipart HTTP/1.1" });
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "axis-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(AxisAudioReceiver), conParams, new SubStreamParameters(StreamTypes.Main));
                var frames = new List<RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var data = Assert.IsType<RawG711UFrameEx>(frames[0]).UndecodedRefData;
                    Assert.Equal(g711, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    data = Assert.IsType<RawG726Frame>(frames[1]).UndecodedRefData;
                    Assert.Equal(g726, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.Equal("GET /axis-cgi/audio/receive.cgi?httptype=multipart HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A camera answering each request once with `body` (Content-Length set), recording the request lines.
        internal static TcpListener Camera(List<string> requests, string body)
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
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Append((char)b);
                            }
                            lock (requests) requests.Add(head.ToString().Split('\r')[0]);
                            var content = Encoding.ASCII.GetBytes(body);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                            stream.Write(content, 0, content.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static object CreateAudioCodec(string parameters, List<string> requests)
        {
            var camera = Camera(requests, parameters);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "root", "pass", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var type = typeof(CodecBase).Assembly.GetType("AxisStreamingSource", true);
                var source = Activator.CreateInstance(type, conParams, null);
                try
                {
                    return type.GetMethod("CreateAudioCodec").Invoke(source, null);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The camera's parameter list names G.726 at 32 kbit/s: the codec handed to the sound assembler is a G726Codec of that rate.
        [Fact]
        public void AxisStreamingSourceReadsTheAudioCodecFromTheCamerasParameters()
        {
            var requests = new List<string>();
            var codec = CreateAudioCodec("root.Audio.A0.AudioEncoding=g726\r\nroot.Audio.A0.BitRate=32000\r\nroot.Audio.A0.SampleRate=8000\r\n", requests);
            var g726 = Assert.IsType<G726Codec>(codec);
            Assert.Equal(32000, g726.Bitrate);
            lock (requests) Assert.Equal("GET /axis-cgi/param.cgi?action=list HTTP/1.1", requests[0]);
        }

        // A parameter list without the audio encoder's rate is refused as unparsable.
        [Fact]
        public void AxisStreamingSourceRefusesAParameterListWithoutTheAudioRates()
        {
            Assert.Throws<ParsingException>(() => CreateAudioCodec("root.Audio.A0.AudioEncoding=g711\r\n", new List<string>()));
        }

        [Fact]
        public void AxisRecordingsOfTheSdCardAreListedInTimeOrder()
        {
            // The camera lists its SD card recordings out of order, the last one still running (no stop time).
            var camera = new ActiPluginTests.CgiCamera(target => target.StartsWith("/axis-cgi/record/list.cgi")
                ? "<?xml version=\"1.0\"?><root><recordings totalnumberofrecordings=\"2\">" +
                  "<recording diskid=\"SD_DISK\" recordingid=\"r2\" starttime=\"2020-05-01T12:00:00.000Z\" stoptime=\"\"/>" +
                  "<recording diskid=\"SD_DISK\" recordingid=\"r1\" starttime=\"2020-05-01T10:00:00.000Z\" stoptime=\"2020-05-01T11:00:00.000Z\"/>" +
                  "</recordings></root>" : "");
            try
            {
                var provider = new AxisArchiveProvider(ActiPluginTests.CameraOnPort(camera.Port));
                var fragments = provider.GetArchiveFragments(new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc),
                    new DateTime(2020, 5, 2, 0, 0, 0, DateTimeKind.Utc));

                Assert.StartsWith("/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&starttime=2020-05-01T00:00:00.0000000Z", camera.Requests.Single());
                Assert.Equal(2, fragments.Count);
                Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc), fragments[0].StartTime.ToUniversalTime());
                Assert.Equal(TimeSpan.FromHours(1), fragments[0].Duration);
                Assert.Equal(new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc), fragments[1].StartTime.ToUniversalTime());
                Assert.True(fragments[1].EndTime > DateTime.UtcNow.AddMinutes(-3)); // still recording: up to two minutes ago
            }
            finally
            {
                camera.Stop();
            }
        }

        // AxisFirmwareVersionProvider (the firmware version of AxisDevicePlugin's channels): the camera's parameter list
        // of the firmware group, the value after its "=".
        [Fact]
        public void AxisFirmwareVersionIsTheValueOfTheCamerasFirmwareParameter()
        {
            var requests = new List<string>();
            var web = BewardPluginTests.WebCamera(request => "Properties.Firmware.Version=5.51.2", requests);
            try
            {
                var provider = new AxisFirmwareVersionProvider(BewardPluginTests.Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    new Dictionary<int, ExternalNetworkPortInfo>()));
                DeviceCapabilities capabilities = null;
                Exception failure = null;
                using (var done = new ManualResetEventSlim())
                {
                    provider.BeginGetCapabilities(result =>
                    {
                        try { capabilities = provider.EndGetCapabilities(result); }
                        catch (Exception ex) { failure = ex; }
                        done.Set();
                    }, null);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                Assert.Null(failure);
                Assert.Equal("5.51.2", capabilities.FirmwareVersion);
                lock (requests)
                    Assert.StartsWith("GET /axis-cgi/admin/param.cgi?action=list&group=Properties.Firmware.Version ", requests.Single());
            }
            finally
            {
                web.Stop();
            }
        }

        // The camera's side of IStringStorage: GETs answered from its parameter list, POSTs to the light control API
        // answered with its lights; every command is kept in the order it came.
        private sealed class AxisLightsCamera : IStringStorage
        {
            public readonly List<string> Commands = new List<string>();
            public string Parameters;
            public string LightInformation;

            public string ReadValueOrDefault(string key, string defaultValue) { throw new NotSupportedException(); }

            public string ReadValue(string key)
            {
                Commands.Add("GET " + key);
                return key == "/axis-cgi/param.cgi?action=list" ? Parameters : null;
            }

            public void WriteValue(string key, string value) { throw new NotSupportedException(); }

            public void Remove(string key) { Commands.Add("GET " + key); }

            public string PostAndRead(string url, string data)
            {
                Commands.Add("POST " + url + " " + data);
                return url == "/axis-cgi/lightcontrol.cgi" && data.Contains("getLightInformation") ? LightInformation : null;
            }

            public void PostAsync(string url, string data) { Commands.Add("POST " + url + " " + data); }
        }

        private const string Lights =
            "{\"apiVersion\":\"1.0\",\"method\":\"getLightInformation\",\"data\":{\"items\":[" +
            "{\"lightID\":\"led0\",\"lightType\":\"IR\",\"enabled\":true,\"synchronizeDayNightMode\":true,\"lightState\":false}," +
            "{\"lightID\":\"led1\",\"lightType\":\"White\",\"enabled\":true,\"synchronizeDayNightMode\":true,\"lightState\":false}]}}";

        [Fact]
        public void LightControllerFindsTheIrCutFilterAndSwitchesTheCamerasIrLights()
        {
            var camera = new AxisLightsCamera
            {
                Parameters = "root.Brand.ProdNbr=Q6045-E\nroot.ImageSource.I0.DayNight.IrCutFilter=auto\nroot.PTZ.Various.V1.IrCutFilter=auto\n",
                LightInformation = Lights,
            };

            var controller = LightController.Create("1", camera);

            Assert.True(controller.IsEnabled);
            controller.ActivateLight();
            controller.DeactivateLight();

            const string cgi = "/axis-cgi/lightcontrol.cgi ";
            Assert.Equal(new[]
            {
                "GET /axis-cgi/param.cgi?action=list",
                "POST " + cgi + "{\"apiVersion\":\"1.0\", \"method\":\"getLightInformation\"}",
                "POST " + cgi + "{\"apiVersion\":\"1.0\",\"method\":\"enableLight\",\"params\":{\"lightID\":\"led0\"}}",
                // The image source's filter (channel 1 is I0) takes yes/no: off for the IR light, on again after.
                "GET /axis-cgi/param.cgi?action=update&ImageSource.I0.DayNight.IrCutFilter=no",
                "POST " + cgi + "{\"apiVersion\":\"1.0\",\"method\":\"activateLight\",\"params\":{\"lightID\":\"led0\"}}",
                "GET /axis-cgi/param.cgi?action=update&ImageSource.I0.DayNight.IrCutFilter=yes",
                "POST " + cgi + "{\"apiVersion\":\"1.0\",\"method\":\"deactivateLight\",\"params\":{\"lightID\":\"led0\"}}",
            }, camera.Commands);
        }

        [Fact]
        public void LightControllerStaysOffWhenTheCameraHasNoLightControlApi()
        {
            // An older camera answers the light API with an error page, not JSON: no light command is ever sent.
            var camera = new AxisLightsCamera
            {
                Parameters = "root.PTZ.Various.IrCutFilter=on\n",
                LightInformation = "<html><body>404 Not Found</body></html>",
            };

            var controller = LightController.Create("2", camera);

            Assert.False(controller.IsEnabled);
            controller.ActivateLight();
            Assert.Equal(2, camera.Commands.Count);
        }

        private static readonly Guid Axis2xx = new Guid("8D129ACD-0770-4867-871E-EF74CF9FE51A");

        [Fact]
        public void ServersPluginHostRegistersTheAxisTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Axis 2xx, 2xxx", types[Axis2xx].DevTypeBrandName + " " + types[Axis2xx].DevTypeModelName);
            Assert.Equal(new[] { new Guid("045FDB2F-68C3-4067-BAF3-65944CBABF16") }, types[Axis2xx].DeviceAlternativeGuids);
            Assert.Equal("Mxxxx, Pxxxx, Qxxxx, Fxx", types[new Guid("B499B4C5-4109-475d-8F08-341A5A5E70BD")].DevTypeModelName);
            Assert.Equal("P(13xx,14xx,32xx,33xx), Q16xx, M1145(-L)", types[new Guid("E3F62966-ACC3-4BC0-88DD-D391FCF9516F")].DevTypeModelName);
        }

        // A 2xx channel's main stream in H.264 is AxisSoundStream: /axis-media/media.amp?videocodec=h264 read over HTTP,
        // the body an H.264 key frame.
        [Fact]
        public void Axis2xxChannelStreamsH264FromMediaAmpOverHttp()
        {
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(H264Part, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis", DevTypeId = Axis2xx, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "root", Password = "secret",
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.ToArray()));
                Assert.IsType<AxisSoundStream>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (webRequests)
                Assert.StartsWith("GET /axis-media/media.amp?videocodec=h264", webRequests[0]);
        }

        // An M/P/Q channel's main stream in JPEG is AxisMotionStream: the camera's MJPEG page over HTTP, its pictures
        // handed on.
        [Fact]
        public void AxisMpqChannelStreamsJpegFromTheMjpegPage()
        {
            var webRequests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var camera = StandInCameras.HttpCamera(query => jpeg, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis", DevTypeId = new Guid("B499B4C5-4109-475d-8F08-341A5A5E70BD"),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "root", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.JPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests));
                Assert.IsType<AxisMotionStream>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (webRequests)
                Assert.StartsWith("GET /axis-cgi/mjpg/video.cgi HTTP/1.1", webRequests[0]);
        }

        // A stand-in camera: answers each request with the body pages maps its path to ("OK" otherwise), one request a connection.
        internal static TcpListener PagesCamera(Dictionary<string, string> pages, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string path = head.ToString().Split(' ')[1];
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(head.ToString().Split(' ')[0] + " " + path + (body.Length > 0 ? " " + body : ""));
                            string page;
                            if (!pages.TryGetValue(path, out page)) page = "OK";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // Axis_2xx_Ptz_GardalorAdapter: a short zoom step asks opticssetup.cgi for the small step, a long one for the big one.
        [Fact]
        public void Axis2xxAdapterAsksOpticsSetupForTheZoomStep()
        {
            var requests = new List<string>();
            var camera = PagesCamera(new Dictionary<string, string>(), requests);
            try
            {
                var ptz = new Axis_2xx_Ptz_GardalorAdapter(Params(camera));
                ptz.StepZoomIn(10);
                ptz.StepZoomOut(100);
                Assert.Equal(new[] { "GET /axis-cgi/opticssetup.cgi?rzoom=+minstep", "GET /axis-cgi/opticssetup.cgi?rzoom=-bigstep" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

    
        // AxisDigitalOutputsController (of AxisDevicePlugin): reads the number of outputs, asks output.cgi for all of them
        // (1-based) and hands their states back 0-based.
        [Fact]
        public void AxisDigitalOutputsControllerReadsTheStatesOfAllOutputs()
        {
            var requests = new List<string>();
            var camera = PagesCamera(new Dictionary<string, string>
            {
                { "/axis-cgi/operator/param.cgi?action=list&group=Output", "root.Output.NbrOfOutputs=2\r\n" },
                { "/axis-cgi/io/output.cgi?check=1,2", "output1=1\r\noutput2=0\r\n" }
            }, requests);
            try
            {
                var outputs = new AxisDigitalOutputsController(Params(camera));
                outputs.Reinitialization();
                var states = outputs.GetOutputsStates();
                Assert.Equal(new[] { "0=1", "1=0" }, states.ConvertAll(p => p.Index + "=" + p.Value).ToArray());
                Assert.Equal("GET /axis-cgi/io/output.cgi?check=1,2", requests[1]);
            }
            finally { camera.Stop(); }
        }

        // A camera's CGI on loopback: notes each request path and answers it with the body the test gives for it.
        internal static TcpListener CgiCamera(List<string> requests, Func<string, string> answerFor, out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var line = new StreamReader(stream, Encoding.ASCII).ReadLine();
                            lock (requests) requests.Add(line.Split(' ')[1]);
                            var body = answerFor(line);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void AxisDigitalOutputsSwitchTheListedOutputPortAndReadItsState()
        {
            var requests = new List<string>();
            int port;
            // Lists port 0 as input and port 1 as output, and reports port 2 (the output's number on the port CGI) as on.
            var listener = CgiCamera(requests, line => line.Contains("action=list")
                ? "root.IOPort.I0.Direction=input\r\nroot.IOPort.I1.Direction=output\r\n"
                : line.Contains("check=") ? "port2=1\r\n" : "OK\r\n", out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Gardalor.IpDevices.IO.IDigitalOutputsController outputs = new MideDor.AxisDigitalOutputs(conParams);

                outputs.Reinitialization();
                outputs.SetOutput(0, 1);
                outputs.SetOutput(0, 0);
                outputs.SetOutput(1001, 1);
                var states = outputs.GetOutputsStates();

                Assert.True(outputs.GetCapabilities().OutputsStatesRequestSupported);
                Assert.Single(states);
                Assert.Equal(1, states[0].Value);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "/axis-cgi/operator/param.cgi?action=list&group=IOPort",
                        "/axis-cgi/io/port.cgi?action=2:/",
                        "/axis-cgi/io/port.cgi?action=2:%5C",
                        "/axis-cgi/io/port.cgi?check=2",
                    }, requests);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AxisInputStatusReplyRaisesOnlyChangedInputs()
        {
            var signals = new List<string>();
            var helper = new Axis_2xx_IO_Helper((index, value) => signals.Add(index + "=" + value));

            helper.ProcessAlarmInData("input1=1\r\ninput2=0\r\n");
            Assert.Equal(new[] { "0=1", "1=0" }, signals);

            signals.Clear();
            helper.ProcessAlarmInData("input1=1\r\ninput2=0\r\n");
            Assert.Empty(signals);

            helper.ProcessAlarmInData("input1=0\r\ninput2=0\r\n");
            Assert.Equal(new[] { "0=0" }, signals);
        }

        [Fact]
        public void BadInputStatusReplyKeepsThePreviousStates()
        {
            // The host's camera log receives the parse error, as BasicPlugin.Initialize sets it.
            LogFacade.LogManager = new Gardalor.McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "axis-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var signals = new List<string>();
            var helper = new Axis_2xx_IO_Helper((index, value) => signals.Add(index + "=" + value));
            helper.ProcessAlarmInData("input1=1\r\n");
            signals.Clear();

            helper.ProcessAlarmInData(null);
            helper.ProcessAlarmInData("input1=99999999999\r\n");
            Assert.Empty(signals);

            helper.ProcessAlarmInData("input1=1\r\n");
            Assert.Empty(signals);
        }

        private static readonly Guid AxisMpq = new Guid(AxisDevicePlugin.AxisMxxxxDeviceGuid);

        private static ICameraServiceProvider MpqChannel(TcpListener camera)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis", DevTypeId = AxisMpq, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "root", Password = "secret", IsPTZ = true, IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // The camera's ptz.cgi info lists the preset query and the continuous moves: the presets are read off
        // query=presetposall, one is gone to by its name, and a continuous move is sent as its two speeds.
        [Fact]
        public void MpqChannelsPtzGoesToAPresetByTheNameTheCameraListsAndMovesContinuously()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path =>
                path.Contains("info=1") ? "query=presetposall\r\ncontinuouspantiltmove=x,y\r\nrpan=x\r\n" :
                path.Contains("query=presetposall") ? "presetposno1=Door\r\npresetposno2=Gate\r\n" : "", requests);
            try
            {
                var ptz = ((CameraStreamProvider)MpqChannel(camera)).GetPtzController();
                Assert.IsType<AxisPtzCamera>(ptz);
                ptz.Reinitialization();
                Assert.Equal(new[] { "Door", "Gate" }, ptz.GetPresetsNames());
                ptz.ContiniousMove(50, -20);
                ptz.SetPresetPosition(1);
                Func<string, bool> asked = tail => { lock (requests) return requests.Any(r => r.StartsWith("GET /axis-cgi/com/ptz.cgi?camera=1&" + tail + " ")); };
                Assert.True(SpinWait.SpinUntil(() => asked("gotoserverpresetname=Gate"), 10000), string.Join("|", requests.ToArray()));
                Assert.True(asked("continuouspantiltmove=50,-20"));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The sound slot: the camera's audio encoding read off param.cgi (G.711 here), then the singlepart receive.cgi
        // body handed on as mu-law frames of the sound slot (the server's SoundMainStream).
        [Fact]
        public void MpqChannelsSoundSlotReceivesTheSinglepartG711Sound()
        {
            var sound = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/axis-cgi/param.cgi")
                ? System.Text.Encoding.ASCII.GetBytes("root.Audio.A0.AudioEncoding=g711\r\nroot.Audio.A0.BitRate=64000\r\nroot.Audio.A0.SampleRate=8000\r\n")
                : sound, requests);
            var cameraService = MpqChannel(camera);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SoundMainStream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimarySecondary);
            try
            {
                Assert.IsType<AxisAudioReceiveStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SoundMainStream, frames[0].StreamType);
                    var data = Assert.IsType<RawG711UFrameEx>(frames[0].Frame).UndecodedRefData;
                    Assert.Equal(sound, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (requests)
                Assert.Contains(requests, r => r.StartsWith("GET /axis-cgi/audio/receive.cgi?httptype=singlepart "));
        }

        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // An address without a port: the camera's RTSP port (554 in the stream) is the stand-in's, entered as the channel's
        // external RTSP port.
        internal static ConnectionParameters ParamsWithRtspPort(TcpListener rtsp, string address)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "axis-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false, false, false,
                address.Contains(":") ? new Dictionary<int, ExternalNetworkPortInfo>()
                    : new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                null, null, null, false, false, false);
        }

        internal static string Describe(Func<TcpListener, string> address, Func<ConnectionParameters, CameraStreamBase> create)
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, requests);
            try
            {
                var driver = create(ParamsWithRtspPort(rtsp, address(rtsp)));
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
                lock (requests) return requests.Find(r => r.StartsWith("DESCRIBE"));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // A stand-in HTTP camera: answers each request (one a connection) with the body given, keeping each request's head.
        private static TcpListener OneBodyCamera(string body, List<string> requests)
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
                            lock (requests) requests.Add(head.ToString());
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        // RtspH264Provider (Axis): the RTSP port comes from the camera's Network_Set.cgi over HTTP; the main stream asks
        // for /3gpp there and hands on the key frame.
        [Fact]
        public void AxisH264StreamTakesTheRtspPortFromNetworkSet()
        {
            var requests = new List<string>();
            TcpListener http = null;
            try
            {
                var describe = Describe(rtsp =>
                {
                    http = OneBodyCamera("RTSPCmdPort=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
                    return "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port;
                }, c => new RtspH264Provider(c, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 }));
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/3gpp ", describe);
                lock (requests) Assert.StartsWith("GET /cgi-bin/Network_Set.cgi?portInfo_tag=get ", requests[0]);
            }
            finally
            {
                http?.Stop();
            }
        }

        // PanoramicModeResolver (the Axis panoramic cameras' view area for the stream URI): a view area named by the
        // configured mode and enabled on the camera gives its 1-based number, a disabled one the default "1", and a quad
        // camera the "quad" source.
        [Fact]
        public void PanoramicModeResolverPicksTheEnabledViewAreaOfTheCamera()
        {
            var resolve = typeof(PanoramicMode).Assembly.GetType("PanoramicModeResolver")
                .GetMethod("GetPanoramicMode", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            const string parameters = "root.Image.I0.Name=Overview\nroot.Image.I0.Enabled=yes\n" +
                                      "root.Image.I1.Name=View Area 1\nroot.Image.I1.Enabled=no\n" +
                                      "root.Image.I2.Name=Panorama\nroot.Image.I2.Enabled=yes\n";

            Assert.Equal("3", resolve.Invoke(null, new object[] { new PanoramicMode("Panorama"), parameters }));
            Assert.Equal("1", resolve.Invoke(null, new object[] { new PanoramicMode("VIEWAREA1"), parameters }));
            Assert.Equal("quad", resolve.Invoke(null, new object[] { new PanoramicMode("Quad"), "root.Image.Source=quad\n" + parameters }));
        }
    }
}
