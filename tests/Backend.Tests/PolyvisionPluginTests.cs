using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Polyvision plug-in (PolyvisionPlugin.cs, DAB6C155-...) loaded by the server's plug-in host: its PVDR recorder
    // through the built recorder registration (CameraTypeRegistration), its P-series camera's channel made through the
    // registry streams from the stand-in RTSP camera of DevicePluginChannelTests on 127.0.0.1, and the PVC's PTZ,
    // through the channel its plug-in makes from the server's registry, against a stand-in ONVIF camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class PolyvisionPluginTests
    {
        private static readonly Guid PolyvisionCamera = new Guid("E0A4B02F-450E-42F1-900E-BF94F3110B0F");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void PluginHostRegistersThePolyvisionTypesWhoseCameraStreamsOverRtsp()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "Polyvision P(N,D,Q,S,R)XX-XX-XXXX", "Polyvision PVDR-xxxxxx", "Polyvision UNI, PRO", "Polyvision PVC" },
                new[] { PolyvisionCamera, new Guid("F69C2817-6440-4EBE-AF28-794917B65C6A"), new Guid("2896E740-9B64-431D-9F92-35663D6F537C"),
                    new Guid("5644A011-FB4B-4052-B4AD-B1B8C810878F") }
                    .Select(id => registry.DevTypes[id]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
            Assert.Equal(DeviceStorageType.DVR, registry.DevTypes[new Guid("F69C2817-6440-4EBE-AF28-794917B65C6A")].StorageType);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "polyvision", DevTypeId = PolyvisionCamera, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.Equal("PolyvisionVideoAudioSubStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/ ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The PVC's PTZ (its ProtocolProcessor, the built ONVIF OnvifPtzController): home goes to the camera's first profile.
        [Fact]
        public void PolyvisionPvcPtzGoesHomeOverOnvif()
        {
            var requests = new List<string>();
            var camera = OnvifPluginTests.Camera(requests, OnvifPluginTests.ImagingAnswers);
            try
            {
                var ptz = EtroVisionPluginTests.Channel("5644A011-FB4B-4052-B4AD-B1B8C810878F", camera).GetPtzController();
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
