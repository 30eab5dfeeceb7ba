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
    // Issues 29-31 (part microdigital33, session 33): the MicroDigital plug-in in its fuller version (006
    // NetworkCameraPlugin.cs, six types; the five-type MicroDigitalPlugin.cs now out as its repeat) loaded by the server's
    // plug-in host; an MDR AH4000 channel made through the registry streams through the recorder's NvrLiveSubStream from
    // a stand-in recorder on 127.0.0.1 (its web port answering the stream capabilities, its RTSP port the stream).
    [Collection("LogFacade.LogManager")]
    public class Microdigital33Tests
    {
        private static readonly Guid Ah4000 = new Guid(NetworkCameraPlugin.Ah4000Guid);

        // The host keeps the fuller version under the plug-in's id; its M series is registered by the Uniview registrar
        // (a camera service, no longer discovery alone) and Initialize goes on to the AH4000 registered after it.
        [Fact]
        public void ServersPluginHostRegistersTheSixMicroDigitalTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<NetworkCameraPlugin>(registry.Plugins.Single(p => p.Id == new Guid("541A15D5-ADF9-407D-B1F8-821582D360CC")));
            Assert.Equal(NetworkCameraPlugin.ModelNamesByGuid.Values.OrderBy(n => n),
                NetworkCameraPlugin.ModelNamesByGuid.Keys.Select(id => registry.DevTypes[id].DevTypeModelName).OrderBy(n => n));
            Assert.NotNull(registry.DevTypes[new Guid(NetworkCameraPlugin.MSeriesGuid)].GetCameraService);
            Assert.Equal(DeviceStorageType.OnDevice, registry.DevTypes[Ah4000].StorageType);
        }

        // AH4000 with the JPEG main stream: the path comes from the recorder's /GetStreamCaps/{channel} answer (one URL a
        // line, as the parser reads them), the RTSP stream from the channel's port 554; the service's archive is the
        // recorder's fragment search and RTSP playback.
        [Fact]
        public void Ah4000ChannelStreamsThePathTheRecordersStreamCapsName()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var requests = new List<string>();
            var webRequests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, picture, requests);
            var web = MideDorPartHTests.HttpCamera((line, body) =>
                "<config>\r\n<streamCaps>\r\n<url><![CDATA[rtsp://127.0.0.1:554/live/ch2main]]></url>\r\n<url><![CDATA[rtsp://127.0.0.1:554/live/ch2sub]]></url>\r\n</streamCaps>\r\n</config>",
                webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ah4000", DevTypeId = Ah4000, ChannelNum = 2,
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var service = (CameraService)cameraService;
                Assert.IsType<MideDorArchiveSourceProvider>(service.ArchiveProvider);
                Assert.Equal(typeof(RtspArchiveFrameProvider), service.StreamClasses[ChannelStreamTypes.PrimaryArchive]);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<NvrLiveSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /GetStreamCaps/2 ", webRequests.First());
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch2main ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                web.Stop();
            }
        }
    }
}
