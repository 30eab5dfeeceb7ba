using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part sanyo25, session 25): the Sanyo VCC plug-in (006 MideDor.2.2.cs) loaded by the server's
    // plug-in host; the older type's alternative H.264 stream is MjpegStreamProvider7 (its MultipartStreamProvider on
    // the built HttpStreamFrameProvider): a first GET of the camera's root for its cookies, then /liveimg.cgi's server
    // push, read by HeaderedFrameReader2 from Dev24jTests' stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug120Tests
    {
        private static readonly Guid Legacy = new Guid("A43F1B83-5CDE-4641-8626-15CF246B2AD4");
        private static readonly Guid Hd4600 = new Guid("9761BDA2-291C-48A5-89FE-BCCAF5F55018");
        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        [Fact]
        public void LegacyTypesAlternativeStreamPlaysTheCamerasServerPushJpegs()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Sanyo VCC-HDxxxx", registry.DevTypes[Legacy].DevTypeBrandName + " " + registry.DevTypes[Legacy].DevTypeModelName);
            Assert.Equal("VCC-HD-4600P,5600P", registry.DevTypes[Hd4600].DevTypeModelName);
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            const string push = "GET /liveimg.cgi?serverpush=1&jpeg=1&framerate=5 HTTP/1.1";
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=frame", part, new[] { "GET / HTTP/1.1", push });
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "sanyo", DevTypeId = Legacy, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra)
                    { StreamFormat = VideoStreamFormats.H264, IsUsingCamFrameRateSetting = false, LiveFrameRate = 5 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                try
                {
                    Assert.IsType<MjpegStreamProvider7>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamB, frames[0].StreamType);
                    var data = ((RawMJPEGFrame)frames[0].Frame).UndecodedRefData;
                    Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.Equal(new[] { "GET / HTTP/1.1", push }, requests.Take(2).ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
