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
    // The Huviron plug-in (006 CameraPlugin3.cs) loaded by the server's plug-in host; a channel of its SK-N490XAI(DN)
    // type played through the plug-in's own driver MjpegCamera2 (on AudioRtspSourceBase and the built RTSP client
    // RtspSessionSecondary), which asks the camera's /mjpeg over RTSP (DevicePluginChannelTests' stand-in camera on
    // 127.0.0.1) and hands on the JPEG picture of the RTP packets.
    [Collection("LogFacade.LogManager")]
    public class HuvironPluginTests
    {
        private static readonly Guid Huviron = new Guid(CameraPlugin3.DeviceTypeGuidText);

        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x02, 0x11, 0x22, 0x33, 0xFF, 0xD9 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheHuvironTypeAndItsChannelPlaysTheCamerasMjpegPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Huviron SK-N490XAI(DN)", registry.DevTypes[Huviron].DevTypeBrandName + " " + registry.DevTypes[Huviron].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 }.OrderBy(f => f), registry.RtfrReferences[Huviron].Keys.OrderBy(f => f));

            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, Jpeg, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "huviron", DevTypeId = Huviron, Ip = "127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG, IsUsingCamResolutionSetting = true }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegCamera2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1/mjpeg ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // A channel of the type whose main stream is MPEG-4 and whose extra stream is MJPEG: the MPEG-4 stream is played by
        // the plug-in's MPEG-4 driver (Mpeg4Camera, the camera's /mpeg4) and the MJPEG one by MjpegCamera2.
        [Fact]
        public void HuvironTypePlaysItsMpeg4StreamThroughTheMpeg4DriverAndItsMjpegStreamThroughTheMjpegDriver()
        {
            var conParams = AvtechPluginTests.Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>());
            var cameraService = (CameraService)PluginFactory.GetDeviceRegistry().DevTypes[Huviron].GetCameraService(conParams, new[]
            {
                new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            Assert.Equal(typeof(Mpeg4Camera), cameraService.StreamClasses[ChannelStreamTypes.Primary]);
            Assert.Equal(typeof(MjpegCamera2), cameraService.StreamClasses[ChannelStreamTypes.ExtraStream]);
        }
    }
}
