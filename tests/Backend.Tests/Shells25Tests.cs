using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part shells25, session 25): the written classes that did no work, joined to the built classes doing
    // it or mended, each through the channel its plug-in makes from the server's registry (or its driver), against
    // stand-ins on 127.0.0.1: the Sigma PTZ and outputs, the Cisco CIVS-IPC-2935's, the Dallmeier DDZ's, the Tantos SDW's and
    // the Qihan camera's PTZ.
    [Collection("LogFacade.LogManager")]
    public class Shells25Tests
    {
        private static CameraStreamProvider Channel(string devType, TcpListener camera, VideoStreamFormats format)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsPTZ = true, IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
            IpDevicesCommon.SystemStarted = true;
            return (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        private static List<string> Lines(List<string> requests)
        {
            lock (requests) return requests.Select(r => r.Substring(0, r.IndexOf(" HTTP/", StringComparison.Ordinal))).ToList();
        }

        // The Sigma type (DevTypeRegistrar): its PTZ is the fw CGI family's FwPtzController (home is PtzCode 260), its output
        // the family's camera-control POST.
        [Fact]
        public void SigmaPtzAndOutputGoOverTheFwCgis()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", requests);
            try
            {
                var channel = Channel(SigmaPlugin.SigmaDeviceGuid, camera, VideoStreamFormats.H264);
                var ptz = channel.GetPtzController();
                Assert.Equal("FwPtzController", ptz.GetType().Name);
                ptz.MoveToHome();
                channel.GetDigitalOutputsController().SetOutput(1, 1);
                Assert.Equal(new[] { "GET /cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode=260&PtzParm=0&RcvData=NO&FwCgiVer=0x0001",
                    "POST /cgi-bin/admin/fwcamctlset.cgi" }, Lines(requests));
                lock (requests) Assert.EndsWith("\r\n\r\nAlarmOut1=1", requests[1]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Cisco CIVS-IPC-2935 (no file gives its PTZ commands): the built HTTP com/ptz.cgi PTZ, a move and its stop.
        [Fact]
        public void CiscoPtzMovesAndStopsThroughThePtzCgi()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", requests);
            try
            {
                var ptz = Channel(CiscoCameraPlugin.Civs2935TypeGuid, camera, VideoStreamFormats.H264).GetPtzController();
                ptz.Reinitialization();
                ptz.ContiniousMove(30, -20);
                ptz.Stop();
                Assert.Equal(new[] { "GET /cgi-bin/com/ptz.cgi?continuouspantiltmove=30,-20", "GET /cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0" },
                    Lines(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Dallmeier DDZ-4010-SM-HD (found and streamed by ONVIF): its PTZ is the built OnvifPtzController.
        [Fact]
        public void DallmeierDdzPtzGoesHomeOverOnvif()
        {
            var requests = new List<string>();
            var camera = DevPlug3Tests.Camera(requests, DevPlug3Tests.Answers);
            try
            {
                var ptz = Channel(DallmeierPlugin.DDF_3000_TYPE_GUID, camera, VideoStreamFormats.MJPEG).GetPtzController();
                Assert.Equal("OnvifPtzController", ptz.GetType().Name);
                ptz.Reinitialization();
                ptz.MoveToHome();
                lock (requests) Assert.StartsWith("/onvif/ptz GotoHomePosition ", requests.Last());
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Tantos TSi-SDW211Z22: the vendor's setup.cgi PTZ (PtzCameraControl3, as its TSi-PTZ311F), a preset 1-based.
        [Fact]
        public void TantosSdwPtzGoesToAPresetThroughSetupCgi()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", requests);
            try
            {
                var ptz = Channel(TantosPlugin.SdwModelGuid, camera, VideoStreamFormats.H264).GetPtzController();
                Assert.Equal("PtzCameraControl3", ptz.GetType().Name);
                ptz.SetPresetPosition(2);
                Assert.Equal(new[] { "GET /setup.cgi?ptzpreset=3" }, Lines(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Qihan driver's PTZ goes to the channel's PTZ port (key 5000), not its web port.
        [Fact]
        public void QihanPtzGoesHomeOnThePtzPort()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:1", 1, Guid.Empty, false, false, false, false, "admin",
                    "secret", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo> { { 5000, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                    null, null, null, false, false, false);
                var ptz = new QihanCamera(conParams, new SubStreamParameters(StreamTypes.Main)).CreatePtzController();
                ptz.Reinitialization();
                ptz.MoveToHome();
                Assert.Equal(new[] { "GET /cgi-bin/com/ptz.cgi?move=home" }, Lines(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        // An H.264 SEI unit of 32 bytes (header 06), its byte 20 set or not.
        private static byte[] Sei(byte flag)
        {
            var unit = new byte[] { 0, 0, 0, 1, 0x06 }.Concat(Enumerable.Repeat((byte)2, 31)).ToArray();
            unit[4 + 20] = flag;
            return unit;
        }

        // The Surveon CAM-1320's built-in motion (SurveonMotionDetectionHelper = the built MotionDetectionHelper3): the
        // drivers' assembler (SurveonMotionStreamFactory) hands each SEI unit of the video to it; a unit whose byte 20 is set
        // is motion in the default full-frame area, the next one with it 0 ends the motion.
        [Fact]
        public void SurveonSeiUnitsReportTheCamerasMotion()
        {
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:1", 1, Guid.Empty, false, false, false, false, "admin",
                "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var results = new List<string>();
            var helper = new CameraStreaming.MotionDetectionHelper3(conParams, rects => results.Add("motion " + rects.Length), () => results.Add("none"));
            helper.Initialize();
            var assembler = (VideoStreamDecoder)Activator.CreateInstance(typeof(PtzControllerBase).Assembly.GetType("SurveonMotionStreamFactory", true),
                new BytesMemoryManager(1 << 20, 4096), helper);
            var codec = new H264VideoCodec(false);
            var sps = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            var pps = new byte[] { 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80 };
            var idr = new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            assembler.Submit(sps.Concat(pps).Concat(Sei(1)).Concat(idr).ToArray(), true, codec);
            assembler.Submit(Sei(0).Concat(idr).ToArray(), true, codec);
            Assert.Equal(new[] { "motion 1", "none" }, results);
        }

        // The CCTV Discover camera's PTZ (CameraStreamProvider6's StreamPtzController): once the driver has logged in on the
        // control port (its two commands), a move and its stop go there as the vendor's 12-byte commands.
        [Fact]
        public void CctvDiscoverPtzSendsItsCommandsOnTheControlPort()
        {
            var control = new TcpListener(IPAddress.Loopback, 0);
            var data = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            data.Start();
            var commands = new List<byte[]>();
            new Thread(() =>
            {
                try
                {
                    using (var controlClient = control.AcceptTcpClient())
                    using (var dataClient = data.AcceptTcpClient())
                    {
                        var controlStream = controlClient.GetStream();
                        for (int n = 0; ; n++)
                        {
                            var command = new byte[12];
                            for (int read = 0; read < 12; )
                            {
                                int count = controlStream.Read(command, read, 12 - read);
                                if (count <= 0)
                                    return;
                                read += count;
                            }
                            lock (commands) commands.Add(command);
                            if (n == 0) // the stream sizes
                                dataClient.GetStream().Write(new byte[] { 0, 0, 0, 0, 0x80, 2, 0xE0, 1, 0x40, 1, 0xF0, 0, 0, 0, 0, 0 }, 0, 16);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listeners
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("281A57C5-77B5-49C0-8607-23D06626053E"), Ip = "127.0.0.1", Login = "admin",
                Password = "secret", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>
                {
                    { 9000, new ExternalNetworkPortInfo(((IPEndPoint)control.LocalEndpoint).Port, true) },
                    { 9001, new ExternalNetworkPortInfo(((IPEndPoint)data.LocalEndpoint).Port, true) }
                }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (commands) return commands.Count >= 2; }, 10000));
                var ptz = ((global::IPtzControllerFactory)driver).CreatePtzController();
                ptz.ContiniousMove(50, -30);
                ptz.Stop();
                Assert.True(SpinWait.SpinUntil(() => { lock (commands) return commands.Count >= 4; }, 10000));
                lock (commands)
                {
                    Assert.Equal(new byte[] { 1, 0, 64, 0, 0, 0, 12, 0, 50, 226, 0, 0 }, commands[2]);
                    Assert.Equal(new byte[] { 1, 0, 64, 0, 0, 0, 12, 0, 0, 0, 0, 0 }, commands[3]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                control.Stop();
                data.Stop();
            }
        }
    }
}
