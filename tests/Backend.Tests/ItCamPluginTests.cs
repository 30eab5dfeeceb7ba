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
    // The ITCam plug-in (006 MideDor.AC-IPC1T2A.cs) loaded by the server's plug-in host, and its JPEG channel, made
    // through the registry as the server makes it, read through TimeoutFrameProvider from a stand-in HTTP camera on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ItCamPluginTests
    {
        [Fact]
        public void PluginHostRegistersTheItCamTypeWhoseJpegChannelReadsTheCamerasPictures()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var itCam = new Guid(ItCamPlugin.ModelGuid);
            Assert.Equal("ITCam AC-IPC1T2A", registry.DevTypes[itCam].DevTypeBrandName + " " + registry.DevTypes[itCam].DevTypeModelName);

            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(p => p == "/mjpeg" ? jpeg : new byte[0], requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "itcam", DevTypeId = itCam, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.JPEG }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<TimeoutFrameProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Gardalor.Frames.RawFrame frame;
                lock (frames) frame = frames[0].Frame;
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame);
                Assert.Equal(jpeg, frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray());
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (requests) Assert.StartsWith("GET /mjpeg ", requests[0]);
        }
    }
}
