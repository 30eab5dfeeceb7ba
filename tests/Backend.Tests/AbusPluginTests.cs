using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The ABUS plug-in (AbusTvipPlugin), loaded by the server's plug-in host: its types, and a channel of the TVIP type
    // made through the registry as the server makes it, against DevicePluginChannelTests' RTSP camera on 127.0.0.1
    // (port 0).
    [Collection("LogFacade.LogManager")]
    public class AbusPluginTests
    {
        // An MPEG-4 part 2 camera's SDP and one VOP (as SiemensPluginTests).
        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        // The ABUS plug-in (AbusTvipPlugin, ED034CC5-...) registers its two types; a TVIP channel made as the server makes it
        // streams its main stream through MacroscopStreamSource: the camera's profile path /stream1 on the RTSP port 554 (here
        // mapped to the stand-in by the channel's port map), the key frame under the server's main stream.
        [Fact]
        public void PluginHostRegistersTheAbusTypesWhoseTvipTypeStreamsItsChannel()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "ABUS TVIPXXXXX", "ABUS IPCB425xx" },
                new[] { new Guid("A93BA2F2-30F4-472B-9DA2-93C4AD900EB8"), new Guid("C78AA794-58D9-447B-A02D-8E7FCB6E9380") }
                    .Select(id => registry.DevTypes[id]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "tvip", DevTypeId = new Guid("A93BA2F2-30F4-472B-9DA2-93C4AD900EB8"), Ip = "127.0.0.1",
                    Login = "installer", Password = "installer",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4, IsUsingCamProfileSetting = true }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", rtspRequests));
                    Assert.IsType<MacroscopStreamSource>(driver);
                    lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/stream1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
            }
        }
    }
}
