using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part shells24, session 24): the written classes that did no work, mended, each through the channel
    // its plug-in makes from the server's registry, against stand-ins on 127.0.0.1: the Bersan S530's and the EtroVision
    // EVxxxx's outputs, the EVxxxx's PTZ, the Polyvision PVC's PTZ and the SyleBex CO-PRO's inputs.
    [Collection("LogFacade.LogManager")]
    public class Shells24Tests
    {
        private static SecChannel ChDef(string devType, TcpListener camera)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsPTZ = true, IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
        }

        private static CameraStreamProvider Channel(SecChannel chDef)
        {
            IpDevicesCommon.SystemStarted = true;
            return (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        private static CameraStreamProvider Channel(string devType, TcpListener camera)
        {
            return Channel(ChDef(devType, camera));
        }

        private static string Line(List<string> requests, int index)
        {
            lock (requests) return requests[index].Substring(0, requests[index].IndexOf(" HTTP/", StringComparison.Ordinal));
        }

        // The S530's outputs (the Melnonex alarm CGI of the built DynacolorDigitalOutputs): output 1 on is AlarmOut[1]'s mode 1.
        [Fact]
        public void BersanS530OutputIsSetThroughTheAlarmOutConfig()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", requests);
            try
            {
                var outputs = Channel(DeviceRegistrationPlugin.S530DeviceTypeGuid, camera).GetDigitalOutputsController();
                Assert.Equal("DynacolorDigitalOutputs", outputs.GetType().Name);
                outputs.SetOutput(1, 1);
                Assert.Matches(@"^GET /cgi-bin/configManager\.cgi\?action=setConfig&AlarmOut(\[|%5B)1(\]|%5D)\.Mode=1$", Line(requests, 0));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The EVxxxx's outputs (the /config/io.cgi of the built DLinkOutputDevice): output 0 on is out1=on; the states read
        // back from the page's outN lines.
        [Fact]
        public void EtroVisionOutputsSetAndReadIoCgi()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "out1=on\r\nout2=off\r\n", requests);
            try
            {
                var outputs = Channel(EtroVisionPlugin.EvxxxxSeriesGuid, camera).GetDigitalOutputsController();
                outputs.SetOutput(0, 1);
                Assert.Equal("GET /config/io.cgi?out1=on", Line(requests, 0));
                Assert.Equal(new[] { "1=1", "2=0" }, outputs.GetOutputsStates().Select(p => p.Index + "=" + p.Value).OrderBy(x => x));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The EVxxxx's PTZ (the NIPCA DLinkPtzDevice, joined): a camera that gives no answer to get_pos takes the /config/
        // branch, its presets read from ptz_preset_list.cgi and one gone to by name.
        [Fact]
        public void EtroVisionPtzGoesToAPresetThroughTheConfigPtzCommands()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => path.Contains("preset_list") ? "presets=Gate,Yard\r\n" : path.Contains("get_pos") ? "" : "OK", requests);
            try
            {
                var ptz = Channel(EtroVisionPlugin.EvxxxxSeriesGuid, camera).GetPtzController();
                Assert.IsType<DLinkPtzDevice>(ptz);
                ptz.Reinitialization();
                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                Assert.Contains("GET /config/ptz_preset.cgi?act=go&name=Yard", Enumerable.Range(0, requests.Count).Select(i => Line(requests, i)));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The PVC's PTZ (its ProtocolProcessor, the built ONVIF OnvifPtzController): home goes to the camera's first profile.
        [Fact]
        public void PolyvisionPvcPtzGoesHomeOverOnvif()
        {
            var requests = new List<string>();
            var camera = DevPlug3Tests.Camera(requests, DevPlug3Tests.Answers);
            try
            {
                var ptz = Channel("5644A011-FB4B-4052-B4AD-B1B8C810878F", camera).GetPtzController();
                Assert.Equal("OnvifPtzController", ptz.GetType().Name);
                ptz.Reinitialization();
                ptz.MoveToHome();
                lock (requests)
                {
                    Assert.StartsWith("/onvif/ptz GotoHomePosition ", requests.Last());
                    Assert.Contains("<ProfileToken>prof1</ProfileToken>", requests.Last());
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
