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
    // Issues 24, 29-31 (part devPlug83, session 23): the Milesight plug-in (006 MilesightPlugin.cs, 8253451A-...) loaded by
    // the server's plug-in host; a channel of its "Milesight Cam" type made through the registry as the server makes it,
    // its main stream played from DevicePluginChannelTests' RTSP camera on 127.0.0.1 (its port 554 mapped there).
    [Collection("LogFacade.LogManager")]
    public class DevPlug83Tests
    {
        private static readonly Guid MilesightCam = new Guid("14E34DDD-BB07-4BBB-9C2C-E513EB42B45F");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The plug-in's two types, the MS-C2972's camera archive and its playback speeds; the Milesight Cam channel's main
        // stream: the path its sub-stream loop maps (StreamTypePathProvider's "/main"), the key frame handed to the server.
        [Fact]
        public void PluginHostRegistersTheMilesightTypesWhoseCamChannelStreamsTheMainPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var c2972 = registry.DevTypes[new Guid("C01888E7-C8A5-48F2-80AC-2C4BFD8E6DDC")];
            Assert.Equal("Milesight MS-C2972-xxx", c2972.DevTypeBrandName + " " + c2972.DevTypeModelName);
            Assert.Equal("Milesight Cam", registry.DevTypes[MilesightCam].DevTypeModelName);
            Assert.Equal(DeviceStorageType.OnDevice, c2972.StorageType);
            Assert.Equal(new[] { 0.25, 0.5, 1, 4 }, c2972.ArchivePlaybackSpeeds);
            Assert.True(new HashSet<VideoStreamFormats> { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.JPEG }
                .SetEquals(registry.RtfrReferences[MilesightCam].Keys));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "milesight", DevTypeId = MilesightCam, Ip = "127.0.0.1", Login = "admin", Password = "secret",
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
                    Assert.IsType<StreamTypePathProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/main ", requests.First(r => r.StartsWith("DESCRIBE")));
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
