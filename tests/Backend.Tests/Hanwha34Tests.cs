using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Basic.Device.Analysts.Tampering;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31, part hanwha34 (session 34): the fuller Hanwha plug-in (Plugin_.cs's HanwhaPlugin, id 0820E8F3-..., in
    // place of the built HanwhaWiseNetPlugin), loaded by the server's plug-in host. Its WiseNet SA channel's video is
    // DevPlug5Tests' (pointed at the plug-in's HanwhaStreamUrlProvider); here the SA channel's built-in analyst stream
    // (CommonAlarmStream) and the multi-sensor channel's focus/zoom PTZ (FocusZoomPtzController), each against a stand-in
    // camera on 127.0.0.1 (Dev24xTests' multipart camera, DevRtspTests' web camera).
    [Collection("LogFacade.LogManager")] // the plug-in and its drivers log through the host's camera log manager
    public class Hanwha34Tests
    {
        private static readonly Guid WiseNetSA = new Guid("C414E4C0-1DA6-49CE-BF16-0EE7D0C84394");
        private static readonly Guid WiseNetMultiSensor = new Guid("7FB07F5A-9581-4AA1-ABA8-4EC3A929EF16");

        // The host keeps HanwhaPlugin for the id with its two types; an SA channel with the camera's tampering analyst on
        // starts CommonAlarmStream on the camera's eventstatus monitor, whose "Tampering=True" part raises one tampering
        // event through the service.
        [Fact]
        public void HostRegistersBothWiseNetTypesAndTheSaChannelsAnalystRaisesTheMonitorsTamperingEvent()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<HanwhaPlugin>(Assert.Single(registry.Plugins, p => p.Id == new Guid("0820E8F3-1F42-42BF-8C13-0D1DA96D859E")));
            Assert.Equal("Hanwha WiseNet", registry.DevTypes[WiseNetSA].DevTypeBrandName + " " + registry.DevTypes[WiseNetSA].DevTypeModelName);
            Assert.Equal("Hanwha WiseNet MultiSensor", registry.DevTypes[WiseNetMultiSensor].DevTypeBrandName + " " + registry.DevTypes[WiseNetMultiSensor].DevTypeModelName);

            var tampering = new TamperingAnalystDescription().Id;
            Assert.Contains(registry.DevTypes[WiseNetSA].CameraBuiltInAnalystDescriptions, d => d.Id == tampering);
            var requests = new List<string>();
            var camera = Dev24xTests.Camera(requests, "-", "", "/stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=monitor",
                new[] { "text/plain", "Channel.0.Tampering=True\r\nChannel.0.Defocus=False\r\n" });
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "sa", DevTypeId = WiseNetSA, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "admin",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                CameraBuiltInAnalystSettingsJson = JsonConvert.SerializeObject(new CameraBuiltInAnalystSettingsHolder
                {
                    CameraBuiltInAnalystsSettings = new List<CameraBuiltInAnalystSettings> { new CameraBuiltInAnalystSettings { Id = tampering, IsAnalystEnabled = true } }
                }, Formatting.Indented, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })
            };
            IpDevicesCommon.SystemStarted = true;
            var service = (CameraStreamProvider)registry.ConstructCameraService(chDef);
            var events = new List<CameraBuiltInTamperingEvent>();
            service.NewRawEvent += (sender, e) => { lock (events) if (e.Event is CameraBuiltInTamperingEvent ev) events.Add(ev); };
            service.StartCameraBuiltInAnalyst(tampering);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", Snapshot(requests)));
            }
            finally
            {
                service.StopCameraBuiltInAnalyst(tampering);
                camera.Stop();
            }
            lock (events) Assert.Equal((int)TamperingType.Tampering, events[0].TamperingType);
            Assert.StartsWith("GET /stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=monitor ", Snapshot(requests)[0]);
        }

        // The multi-sensor type's PTZ is FocusZoomPtzController: it reports zoom and manual focus without presets, sends
        // zoom and focus steps as image.cgi's focus submenu with the step scaled to tens (near as negative), a pan/tilt move
        // as its ptr submenu, and the stop of that move as Pan=0&Tilt=0, all on the channel's zero-based channel.
        [Fact]
        public void MultiSensorChannelsPtzSendsTheCamerasImageCgiFocusZoomAndPtrRequests()
        {
            const string control = "/stw-cgi/image.cgi?action=control&Channel=0&";
            var expected = new[] { "msubmenu=focus&Zoom=100", "msubmenu=focus&Focus=-30", "msubmenu=ptr&Pan=30&Tilt=-40", "msubmenu=ptr&Pan=0&Tilt=0" };
            var requests = new List<string>();
            var camera = DevRtspTests.WebCamera(expected.ToDictionary(r => control + r, r => "OK"), requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ms", DevTypeId = WiseNetMultiSensor, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "admin",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var ptz = ((CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef)).PtzController;
                Assert.IsType<FocusZoomPtzController>(ptz);
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ZoomSupports && ptz.GetCapabilities().ManualFocusSupports);
                Assert.Empty(ptz.GetPresetsNames());

                ptz.StepZoomIn(100);
                ptz.FocusNear(30);
                ptz.ContiniousMove(30, -40);
                ptz.Stop();
                Assert.Equal(expected.Select(r => "GET " + control + r), Snapshot(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        private static string[] Snapshot(List<string> requests)
        {
            lock (requests) return requests.ToArray();
        }
    }
}
