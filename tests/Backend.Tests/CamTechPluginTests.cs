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
    // The CamTech plug-in (in 006 MideDor.7.cs) loaded by the server's plug-in host: its camera and recorder types, and
    // a CamTechNXT channel's main stream on RtspStreamSource: the path of the camera's LAPI answer (a stand-in web
    // camera) read over RTSP (DevicePluginChannelTests' camera, its 554 mapped) to the key frame, on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class CamTechPluginTests
    {
        [Fact]
        public void ServersPluginHostRegistersTheCamTechCameraAndRecorder()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "CamTech CamTechNXT Camera", "CamTech DVR - DDR416H" },
                new[] { "8966B72C-BFD1-4E08-B0CC-CF4E9B4D8F53", "94C8535D-6399-41D2-9180-51197ABB17FA" }
                    .Select(id => types[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
        }

        [Fact]
        public void CamTechCameraChannelStreamsThePathItsLapiPageGives()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Win4NetPluginTests.Sdp, Win4NetPluginTests.StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
                { { "/LAPI/V1.0/Channel/0/Media/LivingStream/0", "{\"Response\": {\"Data\": \"rtsp://192.168.0.13:554/unicast/c1/s0/live\"}}" } }, webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "camtech", DevTypeId = new Guid("8966B72C-BFD1-4E08-B0CC-CF4E9B4D8F53"),
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000),
                    string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                Assert.IsType<RtspStreamSource>(driver);
                lock (webRequests) Assert.Contains("GET /LAPI/V1.0/Channel/0/Media/LivingStream/0", webRequests);
                lock (rtspRequests) Assert.Contains("/unicast/c1/s0/live ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
