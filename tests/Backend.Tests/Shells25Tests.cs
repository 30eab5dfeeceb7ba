using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
    }
}
