using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.CloudProviding;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Macroscop people counter and cloud proxy plug-in (006 h8irMgETWqg_x.cs) loaded by the server's plug-in host;
    // the people counter's channel streams MJPEG from JassunPluginTests' stand-in camera on 127.0.0.1
    // (MjpegFrameReceiver, /mjpeg.cgi), the cloud proxy's channel takes the frames a client sent for the camera (081's
    // external binary frames store).
    [Collection("LogFacade.LogManager")]
    public class PeopleCounterCloudProxyPluginTests
    {
        private static readonly Guid PeopleCounter = new Guid("3FA5B7E7-BE1D-44de-B501-FDB7CF4AC12C");

        private static readonly Guid CloudProxy = new Guid("7B5D4376-F650-4A9B-8A53-C4157A5A0FA1");

        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        // Starts the channel's main stream as the server does and gives the frames that came with its driver.
        private static List<NewRawFrameEventArgs> Play(Guid devType, string address, out CameraStreamBase driver)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "macroscop", DevTypeId = devType, Ip = address, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            if (devType == CloudProxy)
                PluginFactory.GetDeviceRegistry().GetExternalBinaryFramesProvider().AddFrame(new BinaryFrame(
                    new BinaryFrameHeader { ChannelId = chDef.Id, ChannelStreamType = ChannelStreamTypes.Primary, EncodingFormat = "MJPEG" }, Picture));
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                return frames;
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
        }

        private static void AssertPicture(NewRawFrameEventArgs args)
        {
            Assert.Equal(ChannelStreamTypes.SubStreamA, args.StreamType);
            var data = ((RawMJPEGFrame)args.Frame).UndecodedRefData;
            Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
        }

        [Fact]
        public void PeopleCounterChannelStreamsTheCamerasMjpegOverHttp()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[PeopleCounter];
            Assert.Equal("Macroscop 3D People Counter", type.DevTypeBrandName + " " + type.DevTypeModelName);
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part, new[] { "GET /mjpeg.cgi HTTP/1.1" });
            try
            {
                CameraStreamBase driver;
                var frames = Play(PeopleCounter, "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, out driver);
                Assert.IsType<MjpegFrameReceiver>(driver);
                lock (frames) AssertPicture(frames[0]);
                lock (requests) Assert.Equal("GET /mjpeg.cgi HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The server's host offers the clients' frames store, so the cloud proxy type is registered; an MJPEG frame a
        // client sent for the camera comes out of the channel's main stream.
        [Fact]
        public void CloudProxyChannelPlaysTheFrameAClientSentForTheCamera()
        {
            Assert.Equal("Cloud Proxy", PluginFactory.GetDeviceRegistry().DevTypes[CloudProxy].DevTypeModelName);
            CameraStreamBase driver;
            var frames = Play(CloudProxy, "127.0.0.1", out driver);
            Assert.Equal("CloudProxyFrameProvider", driver.GetType().Name);
            lock (frames) AssertPicture(frames[0]);
        }
    }
}
