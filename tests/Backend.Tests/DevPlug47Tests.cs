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
    // Issues 24, 29-31 (part devPlug47, session 22): the Axis plug-in (AxisDevicePlugin) loaded by the server's plug-in
    // host, and a 2xx channel's H.264 stream (AxisSoundStream since part axis30) made through the registry as the server
    // makes it, its video from Dev5moTests' stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug47Tests
    {
        private static readonly Guid Axis2xx = new Guid("8D129ACD-0770-4867-871E-EF74CF9FE51A");

        [Fact]
        public void ServersPluginHostRegistersTheAxisTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Axis 2xx, 2xxx", types[Axis2xx].DevTypeBrandName + " " + types[Axis2xx].DevTypeModelName);
            Assert.Equal(new[] { new Guid("045FDB2F-68C3-4067-BAF3-65944CBABF16") }, types[Axis2xx].DeviceAlternativeGuids);
            Assert.Equal("Mxxxx, Pxxxx, Qxxxx, Fxx", types[new Guid("B499B4C5-4109-475d-8F08-341A5A5E70BD")].DevTypeModelName);
            Assert.Equal("P(13xx,14xx,32xx,33xx), Q16xx, M1145(-L)", types[new Guid("E3F62966-ACC3-4BC0-88DD-D391FCF9516F")].DevTypeModelName);
        }

        // A 2xx channel's main stream in H.264 is the first commit's AxisSoundStream (part axis30; was pointed at the
        // RTSP AxisRtspSubStream): /axis-media/media.amp?videocodec=h264 read over HTTP, the body an H.264 key frame.
        [Fact]
        public void Axis2xxChannelStreamsH264FromMediaAmpOverHttp()
        {
            var webRequests = new List<string>();
            var camera = Dev5moTests.HttpCamera(Axis30Tests.H264Part, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis", DevTypeId = Axis2xx, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "root", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.ToArray()));
                Assert.IsType<AxisSoundStream>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (webRequests)
                Assert.StartsWith("GET /axis-media/media.amp?videocodec=h264", webRequests[0]);
        }

        // An M/P/Q channel's main stream in JPEG is the written AxisMotionStream: the camera's MJPEG page over HTTP, its
        // pictures handed on.
        [Fact]
        public void AxisMpqChannelStreamsJpegFromTheMjpegPage()
        {
            var webRequests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var camera = Dev5moTests.HttpCamera(query => jpeg, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis", DevTypeId = new Guid("B499B4C5-4109-475d-8F08-341A5A5E70BD"),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "root", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.JPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests));
                Assert.IsType<AxisMotionStream>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (webRequests)
                Assert.StartsWith("GET /axis-cgi/mjpg/video.cgi HTTP/1.1", webRequests[0]);
        }
    }
}
