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
    // The EDS plug-in (MacroscopPlugin41, a Caldabex 6xxx type) loaded by the server's plug-in host; its EVDA channel's
    // main stream on the built Caldabex Alert type's driver (DefaultSubStream, RTSP), made through the registry as the
    // server makes it, from DevicePluginChannelTests' stand-in RTSP camera (its 554 mapped to the stand-in's port) on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class EdsPluginTests
    {
        private static readonly Guid Evda = new Guid("02B25496-82AD-47D4-B453-9F55302AB1AF");

        // The host registers the type with its 34567 detection port and the DVRIP archive's speeds; an H.264 channel's main
        // stream plays /tcp_live/ch0_0 on the camera's RTSP port and hands on the key frame.
        [Fact]
        public void EvdaChannelStreamsTheCamerasMainRtspStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[Evda];
            Assert.Equal("EDS EVDA", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Contains(type.ExternalNetworkPortDescriptors, port => port.PortKey == 34567);
            Assert.Equal(new[] { 0.5, 1, 2 }, type.ArchivePlaybackSpeeds);

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(IPcPluginTests.Sdp, IPcPluginTests.StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "evda", DevTypeId = Evda, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<DefaultSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Contains("/tcp_live/ch0_0 ", requests.First(r => r.StartsWith("DESCRIBE")));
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
