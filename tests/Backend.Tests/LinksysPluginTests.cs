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
    // The Linksys plug-in (006 LinksysPlugin.cs) loaded by the server's plug-in host, and its MJPEG channel, made
    // through the registry as the server makes it, streaming from a stand-in HTTP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class LinksysPluginTests
    {
        // The Linksys WVC80N type (006 LinksysPlugin.cs) registered by the host; its MJPEG channel's main stream
        // (MjpegCgiStream) asks the camera for /img/mjpeg.cgi?Speed=30 and hands each JPEG part of the multipart answer on.
        [Fact]
        public void LinksysMjpegChannelStreamsTheCgiPictures()
        {
            var linksys = new Guid("0E5FF61C-5491-4FCE-8563-550D1708958C");
            Assert.Equal("Linksys WVC80N", PluginFactory.GetDeviceRegistry().DevTypes[linksys].DevTypeBrandName + " " + PluginFactory.GetDeviceRegistry().DevTypes[linksys].DevTypeModelName);

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 };
            var part = System.Text.Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n")
                .Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part, new[] { "GET /img/mjpeg.cgi?Speed=30 HTTP/1.1" });
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "wvc", DevTypeId = linksys, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                bool came = SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 15000);
                lock (requests)
                    Assert.True(came, string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            Assert.Equal("MjpegCgiStream", driver.GetType().Name);
            lock (frames)
            {
                Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                var data = frames[0].Frame.UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
            }
        }
    }
}
