using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug73, session 23): the Virtual Camera plug-in (006 VirtualCameraPlugin.cs) loaded by the
    // server's plug-in host; a VirtCam 1.0 channel made through the registry reads the multipart stream of a stand-in
    // camera on 127.0.0.1 (MediaFrameStream), and the PTZ virtual camera's controller (DvrPtzController2) sends its
    // ptz.cgi start/stop commands to a stand-in web camera (Dev5moTests').
    [Collection("LogFacade.LogManager")]
    public class DevPlug73Tests
    {
        private static readonly Guid VirtCam = new Guid("036DCB41-B64A-403A-A92B-B173106A7000");
        private static readonly Guid PtzVirtCam = new Guid("3937BCED-FFB7-401C-BE49-D9CE55830636");
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };

        private static SecChannel Channel(TcpListener camera, Guid type)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "virtcam", DevTypeId = type, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
        }

        [Fact]
        public void ServersPluginHostRegistersTheVirtualCameraTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Virtual Camera VirtCam 1.0", types[VirtCam].DevTypeBrandName + " " + types[VirtCam].DevTypeModelName);
            Assert.Equal("Ptz Virtual Ip Camera", types[PtzVirtCam].DevTypeModelName);
        }

        // The VirtCam channel's main stream asks for the camera's root and gives each image part of the multipart reply
        // to the server's main stream.
        [Fact]
        public void VirtCamChannelStreamsTheImagePartsOfTheCamerasRoot()
        {
            var requests = new List<string>();
            var camera = Cam11Tests.Camera(requests, Jpeg, Jpeg);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(camera, VirtCam));
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.IsType<MediaFrameStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests));
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET / ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // A move to the right starts with the code Right at the top speed (8) on the camera's first channel (0); the stop
        // names the code of the move it stops.
        [Fact]
        public void PtzVirtCamMoveAndStopSendTheSameCode()
        {
            var webRequests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "OK", webRequests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(camera, PtzVirtCam));
                var ptz = ((CameraStreamProvider)cameraService).PtzController;
                Assert.IsType<DvrPtzController2>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(100, 0);
                ptz.Stop();
            }
            finally
            {
                camera.Stop();
            }
            lock (webRequests)
            {
                Assert.Equal(2, webRequests.Count);
                Assert.StartsWith("GET /cgi-bin/ptz.cgi?action=start&channel=0&code=Right&arg1=8&arg2=0&arg3=0 ", webRequests[0]);
                Assert.StartsWith("GET /cgi-bin/ptz.cgi?action=stop&channel=0&code=Right&arg1=0&arg2=0&arg3=0 ", webRequests[1]);
            }
        }
    }
}
