using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2-4 (issues 29-31), part devacps13 (session 11): files directly in 006_MideDor/src (A, C, P, S) against a
    // stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Devacps13Tests
    {
        // A stand-in camera: answers each request with the body pages maps its path to ("OK" otherwise), one request a connection.
        private static TcpListener Camera(Dictionary<string, string> pages, List<string> requests)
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

        private static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // CameraHttpHelper.TryGetSpookPort (of H264StreamProvider4): asks the camera's http.asp and reads the number
        // between the brackets after old_spook_port.
        [Fact]
        public void CameraHttpHelperReadsTheSpookPortFromHttpAsp()
        {
            var requests = new List<string>();
            var camera = Camera(new Dictionary<string, string>
            {
                { "/http.asp", "var http_port = Number(80);\r\nvar old_spook_port = Number(6002);\r\n" }
            }, requests);
            try
            {
                int port;
                Assert.True(CameraHttpHelper.TryGetSpookPort(new NetworkCredential("admin", "admin"),
                    "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, out port));
                Assert.Equal(6002, port);
                Assert.Contains("GET /http.asp", requests);
            }
            finally { camera.Stop(); }
        }

        // PsiaChannelManager: reads the camera's PSIA channels list and takes the second channel for the alternative
        // stream (its RTSP port and path); a channel already on RTP/TCP needs no PUT.
        [Fact]
        public void PsiaChannelManagerTakesTheSecondChannelForTheAlternativeStream()
        {
            const string ns = "xmlns=\"urn:psialliance-org\"";
            var requests = new List<string>();
            var camera = Camera(new Dictionary<string, string>
            {
                { "/PSIA/Streaming/channels", "<?xml version=\"1.0\"?><StreamingChannelList " + ns + ">" +
                    "<StreamingChannel><id>101</id><Transport><rtspPortNo>554</rtspPortNo><Unicast><rtpTransportType>RTP/TCP</rtpTransportType></Unicast></Transport></StreamingChannel>" +
                    "<StreamingChannel><id>102</id><Transport><rtspPortNo>8554</rtspPortNo><Unicast><rtpTransportType>RTP/TCP</rtpTransportType></Unicast></Transport></StreamingChannel>" +
                    "</StreamingChannelList>" }
            }, requests);
            try
            {
                var manager = new PsiaChannelManager(Params(camera), Gardalor.StreamTypes.Alternative);
                manager.LoadChannels();
                Assert.Equal(8554, manager.RtspPort);
                Assert.Equal("/PSIA/Streaming/channels/102", manager.UrlExtension);
                Assert.Equal(new[] { "GET /PSIA/Streaming/channels" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    
        // CgiPtzController7 (the PTZ of BrickcomPlugin): a zoom step of 3 is posted to ptz.cgi as rzoom=+30 (10 camera
        // units a step).
        [Fact]
        public void CgiPtzController7PostsTheZoomStepToPtzCgi()
        {
            var requests = new List<string>();
            var camera = Camera(new Dictionary<string, string> { { "/cgi-bin/ptz.cgi", "OK" } }, requests);
            try
            {
                var ptz = new CgiPtzController7(Params(camera));
                ptz.StepZoomIn(3);
                ptz.FocusNear(2);
                Assert.Equal(new[] { "POST /cgi-bin/ptz.cgi rzoom=+30", "POST /cgi-bin/ptz.cgi rfocus=-20" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    
        // SeeComSnpAfPtzController: a continuous zoom first sets the speed (the host's 0..100 mapped backwards onto the
        // camera's 0..4), then sends the zoom command through vb.htm.
        [Fact]
        public void SeeComSnpAfPtzControllerSetsTheSpeedBeforeTheZoomCommand()
        {
            var requests = new List<string>();
            var camera = Camera(new Dictionary<string, string>(), requests);
            try
            {
                var ptz = new SeeComSnpAfPtzController(Params(camera));
                ptz.ContiniousZoomIn(100);
                Assert.Equal(new[] { "GET /vb.htm?language=ie&ptzspeed=0", "GET /vb.htm?language=ie&ipncptz=zoomin" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // AxisPtzController: reads the preset names from the PTZ.PresetPos parameter list and goes to a preset by its name.
        [Fact]
        public void AxisPtzControllerGoesToAPresetByTheNameTheCameraListed()
        {
            var requests = new List<string>();
            var camera = Camera(new Dictionary<string, string>
            {
                { "/cgi-bin/operator/param?action=list&group=PTZ.PresetPos", "root.PTZ.PresetPos.P0.Name=x\r\nroot.PTZ.PresetPos.P1.Pos=Gate\r\nroot.PTZ.PresetPos.P2.Pos=Yard\r\n" }
            }, requests);
            try
            {
                var ptz = new AxisPtzController(Params(camera));
                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                Assert.Equal("GET /cgi-bin/operator/ptzset?gotoserverpresetname=Yard", requests[1]);
            }
            finally { camera.Stop(); }
        }

        // Axis_2xx_Ptz_GardalorAdapter: a short zoom step asks opticssetup.cgi for the small step, a long one for the big one.
        [Fact]
        public void Axis2xxAdapterAsksOpticsSetupForTheZoomStep()
        {
            var requests = new List<string>();
            var camera = Camera(new Dictionary<string, string>(), requests);
            try
            {
                var ptz = new Axis_2xx_Ptz_GardalorAdapter(Params(camera));
                ptz.StepZoomIn(10);
                ptz.StepZoomOut(100);
                Assert.Equal(new[] { "GET /axis-cgi/opticssetup.cgi?rzoom=+minstep", "GET /axis-cgi/opticssetup.cgi?rzoom=-bigstep" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // PtzCameraController4: its Pelco-D commands go to the channel's queue shared through SubStreamExchangePlace.
        [Fact]
        public void PtzCameraController4QueuesThePelcoCommandsForItsChannel()
        {
            var id = Guid.NewGuid();
            var queue = new Basic.Queues.DataQueue<string>(16);
            Basic.Deprecated.SubStreamExchangePlace<Guid, Basic.Queues.DataQueue<string>>.AddIfNotExists(id, queue);
            try
            {
                var ptz = new PtzCameraController4("127.0.0.1", "admin", "admin", id);
                ptz.ContiniousZoomIn(50);
                ptz.ContiniousZoomOut(50);
                ptz.Stop();
                Assert.Equal(new[] { "0xff010020000021", "0xff010040000041", "0xff010000000001&pause=10&cmd=0xff010000000001" },
                    queue.DequeueAll().ToArray());
            }
            finally { Basic.Deprecated.SubStreamExchangePlace<Guid, Basic.Queues.DataQueue<string>>.RemoveIfExists(id); }
        }
    
        // AxisDigitalOutputsController (of AxisDevicePlugin): reads the number of outputs, asks output.cgi for all of them
        // (1-based) and hands their states back 0-based.
        [Fact]
        public void AxisDigitalOutputsControllerReadsTheStatesOfAllOutputs()
        {
            var requests = new List<string>();
            var camera = Camera(new Dictionary<string, string>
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
    
        // PermissiveOnvifVerificator: the ONVIF finder's verificator that takes any device, whatever its brand and model.
        [Fact]
        public void PermissiveOnvifVerificatorAllowsAnyDevice()
        {
            var device = new Gardalor.IpDevices.Discovery.DeviceInformation { IpAddress = "127.0.0.1", BrandName = "Nobody", ModelName = "X-1" };
            Assert.Equal(Gardalor.IpDevices.Discovery.VerificationType.Allowed, new PermissiveOnvifVerificator().IdentifyDevice(device));
        }
    }
}
