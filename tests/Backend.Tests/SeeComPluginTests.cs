using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.SeeCom.Models.SNP.Alarm;
using Xunit;

namespace Backend.Tests
{
    // The SeeCom, Dynacolor (EVC), ProxisCctv and Sanetron plug-ins loaded by the server's plug-in host, and an SNP AF
    // channel made from the registry streaming from a stand-in RTSP camera; the SNP AF alarm stream and PTZ controller of
    // 006_MideDor/src made directly, polling a stand-in web camera's inputs and driving one, on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class SeeComPluginTests
    {
        private static readonly Guid SnpAfType = new Guid(SeeComPlugin.SnpAfDeviceTypeGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The four plug-ins register their types with the server's host; a channel of the SNP AF type (its H.264 main
        // stream, SeeComSnpRtspStream of Plugin.2.cs) asks the camera's RTSP port (the channel's port 554) for the base path (the
        // main stream's, no "/1") and hands the key frame to the server's main stream.
        [Fact]
        public void PluginsRegisterTheirTypesAndAnSnpAfChannelStreamsTheCamerasH264()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var names = new Dictionary<string, string>
            {
                { SeeComPlugin.SncDeviceTypeGuid, "SeeCOM SNC series" }, { SeeComPlugin.SnpDeviceTypeGuid, "SeeCOM SNP series" },
                { SeeComPlugin.SnpAfDeviceTypeGuid, "SeeCOM SNP AF Series" }, { "A3CE5560-5C7E-4BC4-B5D1-F1AADF5DEC35", "PROXISCCTV PX-IP series" },
                { "B1BCFC4B-00F7-4ACE-9E9B-ED8F299558F7", "PROXISCCTV PX-PT series" }, { "E8A69892-EA34-4D82-A318-0D6DDE964813", "EVC-DN series" },
                { "B14C9AA0-B8D3-4EA4-AE11-B66C5A329B22", "EVC-PT series" }, { SanetronPlugin.DeviceTypeGuidString, "SANETRON SN-NH6RC130H" }
            };
            foreach (var name in names)
            {
                var info = registry.DevTypes[new Guid(name.Key)];
                Assert.EndsWith(name.Value, info.DevTypeBrandName + " " + info.DevTypeModelName);
            }
            Assert.True(registry.RtfrReferences[SnpAfType].ContainsKey(VideoStreamFormats.H264));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = SnpAfType, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<SeeComSnpRtspStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+ ", requests.First(r => r.StartsWith("DESCRIBE")));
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

        // SeeComSnpAfAlarmSubStream: with input processing on it polls the camera's input state page and reports the
        // state it reads as the server's input 1.
        [Fact]
        public void SnpAfAlarmStreamReportsTheCamerasInputState()
        {
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string> { { "/vb.htm?paratest=dicurstatus", "OK dicurstatus=1\r\n" } }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Assert.True(conParams.IsIOProcessingOn);
                var driver = new SeeComSnpAfAlarmSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                driver.EventReceived += (sender, args) =>
                {
                    var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (ev != null) lock (events) events.Add(ev);
                };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events)
                    {
                        Assert.Equal(1, events[0].InputNumber);
                        Assert.Equal(1, events[0].Level);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.Equal("GET /vb.htm?paratest=dicurstatus", requests[0]);
            }
            finally
            {
                web.Stop();
            }
        }

    
        // SeeComSnpAfPtzController: a continuous zoom first sets the speed (the host's 0..100 mapped backwards onto the
        // camera's 0..4), then sends the zoom command through vb.htm.
        [Fact]
        public void SeeComSnpAfPtzControllerSetsTheSpeedBeforeTheZoomCommand()
        {
            var requests = new List<string>();
            var camera = AxisPluginTests.PagesCamera(new Dictionary<string, string>(), requests);
            try
            {
                var ptz = new SeeComSnpAfPtzController(AxisPluginTests.Params(camera));
                ptz.ContiniousZoomIn(100);
                Assert.Equal(new[] { "GET /vb.htm?language=ie&ptzspeed=0", "GET /vb.htm?language=ie&ipncptz=zoomin" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
