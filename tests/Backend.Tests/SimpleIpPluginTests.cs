using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The SimpleIP plug-in (SimpleIpPlugin.cs) loaded by the server's plug-in host; its channels made through the
    // registry as the server makes them stream from stand-in web cameras on 127.0.0.1: an SPC-(6xx,7xx) [new] channel
    // from the port its /content/advc.asp page gives, then the picture read there; an SPCHD-2xx channel from the
    // camera's MPEG-4 script.
    [Collection("LogFacade.LogManager")]
    public class SimpleIpPluginTests
    {
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 0xFF, 0xD9 };

        // The host registers the five types; the [new] type's MPEG-4 main stream (SimpleIpCameraStream) asks the web page
        // for its serverport, reads the stream there and hands on its picture part as an MJPEG frame of its bytes.
        [Fact]
        public void SpcNewChannelStreamsFromTheServerPortItsPageGives()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = new Guid("7F7CFCE0-88C8-4A47-AAD5-D62A98F177FB");
            Assert.Equal("SimpleIP SPC-(6xx,7xx) [new]", registry.DevTypes[type].DevTypeBrandName + " " + registry.DevTypes[type].DevTypeModelName);
            Assert.Equal("SPCHD-200A", registry.DevTypes[new Guid("5EB94DB8-FE37-4A0D-B4AF-76D3A5D5CAAC")].DevTypeModelName);

            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + Jpeg.Length + "\r\n\r\n");
            var streamRequests = new List<string>();
            var media = StandInCameras.HttpCamera(path => part.Concat(Jpeg).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray(), streamRequests);
            var pageRequests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path == "/content/advc.asp"
                ? "var rtspport = 554;\r\nvar serverport = " + ((IPEndPoint)media.LocalEndpoint).Port + ";\r\n" : "", pageRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "simpleip", DevTypeId = type, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MideDor.SimpleIpCameraStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", pageRequests) + "|" + string.Join("|", streamRequests));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0].Frame;
                var data = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(first).UndecodedRefData;
                Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (pageRequests) Assert.StartsWith("GET /content/advc.asp ", pageRequests[0]);
                lock (streamRequests) Assert.StartsWith("GET / ", streamRequests[0]);
            }
            finally
            {
                web.Stop();
                media.Stop();
            }
        }

        // The SPCHD-2xx type's MPEG-4 main stream (FrameStreamProvider2 on 003's HttpMediaStreamProviderBase) asks the
        // camera's /ipcam/ MPEG-4 script over HTTP (TrendNetPluginTests' multipart camera) and hands on the picture part as an I-VOP.
        [Fact]
        public void SpcHdChannelStreamsTheIpcamMpeg4Script()
        {
            // The video object layer, then an I-VOP (as TrendNetPluginTests' Aviosys camera sends them).
            var vop = new byte[] { 0, 0, 1, 0x20, 8, 8, 8, 0, 0, 1, 0xB6, 0x10, 1, 2, 3 };
            var requests = new List<string>();
            var camera = TrendNetPluginTests.Camera(requests, vop);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "spchd", DevTypeId = new Guid("F2E5F615-3FDE-4976-B680-6F51D1D915A2"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<FrameStreamProvider2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /ipcam/mpeg4", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
