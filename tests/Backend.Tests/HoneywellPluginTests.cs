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
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Honeywell plug-in as the server's plug-in host loads it: the fuller MacroscopPlugin40 (the built copy of the
    // plug-in with id 3201141B-...) and its EQUIP Series driver (HoneywellEquipStreamProvider on the built
    // RtspFrameProvider, its interleaved wrapper RtspInterleavedStream and the SET_PARAMETER keep-alive
    // HoneywellMPEGRtspController), through a channel of the EQUIP Series type and a stand-in RTSP camera on 127.0.0.1;
    // its HISD-2201-WE channel's MJPEG stream from a stand-in MJPEG camera. The PTZ controllers of its cameras in
    // 006_MideDor/src (GoformPtzDevice on PtzDeviceBase, JsonPtzController, GetRequestPtzController), joined to 003's
    // PtzControllerBase, are made as the plug-in makes them and run against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class HoneywellPluginTests
    {
        private const string EquipSeries = "DFD5FC08-C8E7-48F8-BF14-4FDBAD06129F";

        // The camera's main stream: H.264 (the plug-in offers MPEG-4 on the sub-streams only), its key frame's SPS, PPS and
        // slice each an RTP packet.
        private const string EquipSdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";

        private static readonly byte[] KeyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");

        private static readonly byte[][] Units = { KeyFrame.Skip(4).Take(21).ToArray(), KeyFrame.Skip(29).Take(4).ToArray(), KeyFrame.Skip(36).ToArray() };

        // A request's head and, after it, as many bytes of body as its Content-Length says.
        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            var length = Regex.Match(Encoding.ASCII.GetString(bytes.ToArray()), @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
            for (int i = 0; length.Success && i < int.Parse(length.Groups[1].Value); i++)
                bytes.Add((byte)stream.ReadByte());
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // The camera's RTSP server on loopback: answers with the SDP and, after PLAY, sends the key frame as interleaved RTP
        // packets every 50 ms, still reading the requests that come between (its SET_PARAMETER answered with the given body).
        private static TcpListener EquipCamera(List<string> requests, string setParameterAnswer)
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
                        bool playing = false;
                        for (ushort seq = 1; ; )
                        {
                            if (!playing || client.Available > 0)
                            {
                                string request = ReadRequest(stream);
                                if (request == null)
                                    return;
                                lock (requests) requests.Add(request);
                                string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                                string answer = head + "Session: 7\r\n\r\n";
                                if (request.StartsWith("DESCRIBE"))
                                    answer = head + "Content-Type: application/sdp\r\nContent-Length: " + EquipSdp.Length + "\r\n\r\n" + EquipSdp;
                                else if (request.StartsWith("SETUP"))
                                    answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                                else if (request.StartsWith("SET_PARAMETER"))
                                    answer = head + "Content-Length: " + setParameterAnswer.Length + "\r\n\r\n" + setParameterAnswer;
                                var bytes = Encoding.ASCII.GetBytes(answer);
                                stream.Write(bytes, 0, bytes.Length);
                                playing |= request.StartsWith("PLAY");
                                continue;
                            }
                            foreach (var unit in Units)
                            {
                                var packet = new byte[] { 0x24, 0, 0, (byte)(12 + unit.Length), 0x80, (byte)((unit == Units.Last() ? 0x80 : 0) | 96),
                                    (byte)(seq >> 8), (byte)seq++, 0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(unit).ToArray();
                                stream.Write(packet, 0, packet.Length);
                            }
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ICameraServiceProvider EquipChannel(TcpListener camera, bool io)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "equip", DevTypeId = new Guid(EquipSeries), Ip = "127.0.0.1", Login = "admin", Password = "1234",
                IsIOProcessingOn = io,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // The plug-in id's loaded plug-in is MacroscopPlugin40, which registers the two types of the older plug-in
        // (HoneywellMacroscopPlugin) and its EQUIP Series; a channel of that type streams the camera's /h264 over
        // interleaved RTSP and hands its H.264 key frame to the server's main stream.
        [Fact]
        public void EquipSeriesChannelOfPlugin40StreamsTheCamerasH264OverInterleavedRtsp()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<MacroscopPlugin40>(Assert.Single(registry.Plugins, p => p.Id == new Guid("3201141B-C5B9-4880-8D8F-FE13D1FCE1BE")));
            foreach (var type in new[] { "EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B CAIPSD334T-OW", "8CD0D73B-9F5D-41FB-9011-21D78247F1FE HISD-2201-WE", EquipSeries + " EQUIP Series" })
                Assert.Equal("Honeywell " + type.Substring(37), registry.DevTypes[new Guid(type.Substring(0, 36))].DevTypeBrandName + " " + registry.DevTypes[new Guid(type.Substring(0, 36))].DevTypeModelName);

            var requests = new List<string>();
            var camera = EquipCamera(requests, "");
            var cameraService = EquipChannel(camera, false);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.IsType<HoneywellEquipStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", Snapshot(requests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                var sent = Snapshot(requests);
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264 ", sent.First(r => r.StartsWith("DESCRIBE")));
                Assert.Contains("interleaved=", sent.First(r => r.StartsWith("SETUP")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // With the channel's inputs on, the interleaved keep-alive asks the camera every 2 s with a SET_PARAMETER of
        // <PingRsp/> (Content-type text/xml); the camera's answer <AlarmInput>1</AlarmInput> among the RTP packets is the
        // channel's input 1 going high.
        [Fact]
        public void EquipSeriesKeepAlivePollsTheAlarmInputAndRaisesTheCamerasAnswer()
        {
            var requests = new List<string>();
            var camera = EquipCamera(requests, "<AlarmInput>1</AlarmInput>\r\n");
            var cameraService = EquipChannel(camera, true);
            var inputs = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                driver.EventReceived += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (inputs) inputs.Add(input);
                };
                Assert.True(SpinWait.SpinUntil(() => { lock (inputs) return inputs.Count > 0; }, 15000), string.Join("|", Snapshot(requests)));
                lock (inputs)
                {
                    Assert.Equal(1, inputs[0].InputNumber);
                    Assert.Equal(1, inputs[0].Level);
                }
                var poll = Snapshot(requests).First(r => r.StartsWith("SET_PARAMETER"));
                Assert.StartsWith("SET_PARAMETER rtsp://127.0.0.1 RTSP/1.0\r\n", poll);
                Assert.Contains("\r\nContent-type: text/xml\r\nContent-Length: 10\r\n\r\n<PingRsp/>", poll);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The inputs as the server starts them on their own (StartReceivingFrames(IO)): the EQUIP driver fills the IO
        // slot, plays the camera's session and raises its answer.
        [Fact]
        public void EquipSeriesInputsStreamStartsOnItsOwnAndRaisesTheCamerasAnswer()
        {
            var requests = new List<string>();
            var camera = EquipCamera(requests, "<AlarmInput>1</AlarmInput>\r\n");
            var cameraService = EquipChannel(camera, true);
            var inputs = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.IO);
                driver = Assert.IsType<HoneywellEquipStreamProvider>(((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO));
                driver.EventReceived += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (inputs) inputs.Add(input);
                };
                Assert.True(SpinWait.SpinUntil(() => { lock (inputs) return inputs.Count > 0; }, 15000), string.Join("|", Snapshot(requests)));
                lock (inputs) Assert.Equal(1, inputs[0].Level);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        private static string[] Snapshot(List<string> requests)
        {
            lock (requests) return requests.ToArray();
        }

        // GoformPtzDevice (made by the Honeywell plug-in with the channel's connection parameters): a diagonal move is one
        // JSON post to /goform/frmPTZ, the login object then the direction's code (up-right 25) with the vector's length
        // (x=30, y=40: 50) scaled into the camera's 1..10; the stop is the first direction's code with start=1 and speed 0.
        [Fact]
        public void GoformPtzDevicePostsDiagonalMoveAndStopAsJson()
        {
            var requests = new List<string>();
            var seen = new CountdownEvent(2);
            var camera = UniviewPluginTests.CountingCamera(requests, seen);
            try
            {
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("GoformPtzDevice", true), UniviewPluginTests.CameraParams(camera));
                ptz.ContiniousMove(30, 40);
                ptz.Stop();
                Assert.True(seen.Wait(10000));
                const string login = "{\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"admin\",\"pwd\":\"admin\"},";
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Equal("POST //goform//frmPTZ " + login + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":25,\"start\":0,\"speed\":5}}}",
                        requests[0]);
                    Assert.Equal("POST //goform//frmPTZ " + login + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":21,\"start\":1,\"speed\":0}}}",
                        requests[1]);
                }
            }
            finally { camera.Stop(); }
        }

        // The Honeywell plug-in (MacroscopPlugin40): the CAIPSD334T-OW's PTZ is the built vb.htm controller (its
        // HoneywellPtzWorker repeats it); the HISD-2201-WE's MJPEG stream (GoformMediaStream, = the built MjpegStream6)
        // plays the page its channel's address names.
        [Fact]
        public void HoneywellGoformChannelStreamsThePicturesOfItsAddressesPage()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var goform = new Guid("8CD0D73B-9F5D-41FB-9011-21D78247F1FE");
            Assert.Equal("Honeywell HISD-2201-WE", registry.DevTypes[goform].DevTypeBrandName + " " + registry.DevTypes[goform].DevTypeModelName);
            Assert.IsType<GetRequestPtzController>(((CameraStreamProvider)registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "vb", DevTypeId = new Guid("EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B"), Ip = "127.0.0.1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            })).PtzController);
            var requests = new List<string>();
            var camera = StandInCameras.MjpegCamera(new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 }, requests);
            try
            {
                GallaDorPluginTests.Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "goform", DevTypeId = goform, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port + "/mjpeg.cgi",
                    Login = "admin", Password = "admin", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                }, typeof(MjpegStream6), requests, typeof(Gardalor.Frames.Video.RawMJPEGFrame));
            }
            finally
            {
                camera.Stop();
            }
            lock (requests) Assert.StartsWith("GET /mjpeg.cgi ", requests[0]);
        }

        // JsonPtzController: a diagonal move posts the JSON command with its direction code and the speed scaled to
        // 1..10; Stop posts the stop flag with the first code.
        [Fact]
        public void JsonMovesAndStopsThroughFrmPtz()
        {
            var requests = new List<string>();
            var camera = PtzControllerTests.OkCamera(requests);
            try
            {
                var ptz = new JsonPtzController(PtzControllerTests.Params(camera));
                ptz.ContiniousMove(30, 40);
                ptz.Stop();
                const string auth = "{\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"admin\",\"pwd\":\"admin\"},";
                lock (requests) Assert.Equal(new[]
                {
                    "POST //goform//frmPTZ " + auth + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":26,\"start\":0,\"speed\":6}}}",
                    "POST //goform//frmPTZ " + auth + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":21,\"start\":1,\"speed\":0}}}"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // JsonPtzController: a quote or backslash in the login or password is escaped in the JSON body.
        [Fact]
        public void JsonEscapesTheLoginAndPasswordInTheBody()
        {
            var requests = new List<string>();
            var camera = PtzControllerTests.OkCamera(requests);
            try
            {
                var ptz = new JsonPtzController(new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "ad\"min", "pa\\ss", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false));
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "POST //goform//frmPTZ {\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"ad\\\"min\",\"pwd\":\"pa\\\\ss\"}," +
                    "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":21,\"start\":1,\"speed\":0}}}"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // GetRequestPtzController: a diagonal up-left at full speed is control 5 at the camera's top speed 21.
        [Fact]
        public void GetRequestPtzControllerMovesDiagonallyAtTopSpeed()
        {
            var requests = new List<string>();
            var camera = EverFocusPluginTests.Camera(requests);
            try
            {
                var ptz = PtzControllerTests.Make("GetRequestPtzController", HanwhaPluginTests.Params(camera));
                ptz.ContiniousMove(-100, 100);
                lock (requests) Assert.Equal(new[] { "GET /vb.htm?control=5&speed=21&point=0" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
