using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The AxyCam plug-in (ProtVrsAlarmDVR.cs) loaded by the server's plug-in host: its types, and an ATN channel made
    // through the registry as the server makes it, its main stream (RtspAudioStream) playing "/1" from a stand-in RTSP
    // camera on 127.0.0.1 (the channel's port 554 pointed at it).
    [Collection("LogFacade.LogManager")]
    public class AxyCamPluginTests
    {
        private static readonly Guid AxyCamAd = new Guid("3295B695-2D85-497C-AAE0-C6B61A90D662");

        private static readonly Guid AxyCamAtn = new Guid("695240F5-70C0-46CB-8176-3FA49B21B242");

        [Fact]
        public void PluginRegistersTheAxyCamTypesAndAnAtnChannelStreamsItsMainPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("AxyCam AD-Series", registry.DevTypes[AxyCamAd].DevTypeBrandName + " " + registry.DevTypes[AxyCamAd].DevTypeModelName);
            Assert.Equal("AxyCam ATN-Series", registry.DevTypes[AxyCamAtn].DevTypeBrandName + " " + registry.DevTypes[AxyCamAtn].DevTypeModelName);
            Assert.True(registry.RtfrReferences[AxyCamAtn].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(EtroVisionPluginTests.Sdp, EtroVisionPluginTests.StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = AxyCamAtn, Ip = "127.0.0.1", Login = "admin", Password = "admin",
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
                    Assert.Equal("RtspAudioStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/1 ", requests.First(r => r.StartsWith("DESCRIBE")));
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
    }
}
