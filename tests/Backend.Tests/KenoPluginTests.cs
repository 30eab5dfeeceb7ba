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
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The KENO plug-in (MacroscopPlugin39, a Beward clone) loaded by the server's plug-in host; its KN-(BE,CE,DE)
    // channel made through the registry as the server makes it, the main stream (DefaultVideoStream, the built Beward
    // RTSP stream RtspStreamProviderPrimary) asking the RTSP port of a stand-in web camera and playing
    // DevicePluginChannelTests' stand-in RTSP camera on that port, all on 127.0.0.1. The KENO classes of
    // 006_MideDor/src beside it: the KN-PVN1BR's UDP device finder against a stand-in camera on 127.0.0.1 (the finder's
    // own port, fixed by its code), its door phone input helper, and the preset names of its PTZ (PresetNamesProvider)
    // against a stand-in camera.
    [Collection("LogFacade.LogManager")]
    public class KenoPluginTests
    {
        private static readonly Guid KnBeCeDe = new Guid("DAEBB355-CCAB-4723-924E-AEFC41DC375D");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheKenoTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("KENO KN-(BE,CE,DE)xxx(C,F,V)xxx", types[KnBeCeDe].DevTypeBrandName + " " + types[KnBeCeDe].DevTypeModelName);
            Assert.Equal("KN-CE201V2812", types[new Guid("8EA78648-C0B8-4A23-A1D0-35915E651FCA")].DevTypeModelName);
            Assert.Equal("KN-PVN1BR", types[new Guid("782CF5C6-52D9-495A-96F8-D39DDEB6D21A")].DevTypeModelName);
            Assert.Equal("Smart Series", types[new Guid("60D93E99-1CDF-4FC3-81BF-793603F3E543")].DevTypeModelName);
        }

        // An H.264 main stream: the RTSP port asked of /cgi-bin/rtsp_cgi, then /av0_0 played there; its key frame handed on.
        [Fact]
        public void BeCeDeChannelStreamsTheCamerasFirstRtspStream()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/rtsp_cgi")
                ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "keno", DevTypeId = KnBeCeDe, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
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

        // KENO KN-PVN1BR finder (on 003's BroadcastDiscoveryFinder): listens on UDP 10000; an answer declaring its device
        // type gives the camera with the HTTP and RTSP ports it names.
        [Fact]
        public void KenoFinderReadsThePortsTheCameraAnnounces()
        {
            using (var camera = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var target = new IPEndPoint(IPAddress.Loopback, 10000);
                var found = ActiPluginTests.Search(ActiPluginTests.Finder("KenoDeviceFinder"), () =>
                {
                    var stop = DateTime.UtcNow.AddSeconds(10);
                    new Thread(() =>
                    {
                        try
                        {
                            while (DateTime.UtcNow < stop)
                            {
                                byte[] b = Encoding.UTF8.GetBytes("<MESSAGE><DeviceType>IPC-289-1CH</DeviceType>\n<HttpPort>8080</HttpPort><RtspPort>8554</RtspPort></MESSAGE>");
                                camera.Send(b, b.Length, target);
                                Thread.Sleep(200);
                            }
                        }
                        catch (Exception) { } // the test closed the camera
                    }) { IsBackground = true }.Start();
                });
                var device = found[0];
                Assert.Equal("KENO", device.BrandName);
                Assert.Equal("127.0.0.1", device.IpAddress);
                Assert.Equal(8080, device.Ports["WebPort"].Value);
                Assert.Equal(8554, device.Ports[""].Value);
                Assert.Equal(554, device.Ports[""].DefaultValue);
            }
        }

        [Fact]
        public void KenoDoorPhoneInputOpensTheDoorOnAClosedContactAndReportsEachInputChangeOnce()
        {
            var door = new DoorPhoneController();
            int opened = 0, closed = 0;
            door.DoorOpened += (sender, e) => opened++;
            door.DoorClosed += (sender, e) => closed++;
            var signals = new List<string>();
            var helper = new MideDor.DevCon.KENO.Models.KN_PVN1BR.IO.KN_PVN1BR_InputHelper((index, level) => signals.Add(index + "=" + level), door);

            helper.ProcessAlarmInData("<AlarmIn01 Name=\"door\" Value=\"true\"/>");
            helper.ProcessAlarmInData("<AlarmIn01 Name=\"door\" Value=\"true\"/>");
            // The contact opens again at once: the input goes back to 0, but the door phone keeps the door open (it
            // closes only when the contact is open 30 minutes after the door opened).
            helper.ProcessAlarmInData("<AlarmIn01 Name=\"door\" Value=\"false\"/>");
            // A message without an input is ignored.
            helper.ProcessAlarmInData("<Heartbeat/>");

            Assert.Equal(new[] { "0=1", "0=0" }, signals);
            Assert.Equal(1, opened);
            Assert.Equal(0, closed);
        }

        // The door phone may write the input value in capitals: "TRUE" is a closed contact as "true" is.
        [Fact]
        public void KenoDoorPhoneInputReadsACapitalTrueAsAClosedContact()
        {
            var door = new DoorPhoneController();
            int opened = 0;
            door.DoorOpened += (sender, e) => opened++;
            var signals = new List<string>();
            var helper = new MideDor.DevCon.KENO.Models.KN_PVN1BR.IO.KN_PVN1BR_InputHelper((index, level) => signals.Add(index + "=" + level), door);

            helper.ProcessAlarmInData("<AlarmIn01 Name=\"door\" Value=\"TRUE\"/>");

            Assert.Equal(new[] { "0=1" }, signals);
            Assert.Equal(1, opened);
        }

        // A stand-in camera: answers each request with "OK", one request a connection, and notes "METHOD path [body]".
        private static TcpListener Camera(List<string> requests)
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
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(parts[0] + " " + parts[1] + (body.Length > 0 ? " " + body : ""));
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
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

        // PresetNamesProvider (Macroscop's preset list on JsonPtzController): presets are named from "0", unlike the
        // base's "1".."20", and recalling one posts its zero-based index to frmPTZ.
        [Fact]
        public void PresetNamesProviderNamesFromZeroAndRecallsThroughFrmPtz()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new PresetNamesProvider(Params(camera));
                string[] names = ptz.GetPresetsNames();
                Assert.Equal(Enumerable.Range(0, 20).Select(i => i.ToString()).ToArray(), names);
                ptz.SetPresetPosition(3);
                const string auth = "{\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"admin\",\"pwd\":\"admin\"},";
                lock (requests) Assert.Equal(new[]
                {
                    "POST //goform//frmPTZ " + auth + "\"data\":{\"type\":4,\"ch\":1,\"oper\":{\"code\":39,\"idx\":3}}}"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
