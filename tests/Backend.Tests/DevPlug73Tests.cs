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
    // ptz.cgi start/stop commands to a stand-in web camera (Dev5moTests'); the JVC plug-in (006 JvcPlugin.cs) loaded
    // the same way, its JPEG channel asking a stand-in camera's /api/video for pictures (JpegStream of MediaClientJpeg.cs).
    [Collection("LogFacade.LogManager")]
    public class DevPlug73Tests
    {
        private static readonly Guid VirtCam = new Guid("036DCB41-B64A-403A-A92B-B173106A7000");
        private static readonly Guid PtzVirtCam = new Guid("3937BCED-FFB7-401C-BE49-D9CE55830636");
        private static readonly Guid Jvc = new Guid("835AF6F9-4283-45ba-A024-C74C4376B822");
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };

        // A JVC camera's video port on loopback: notes each request; answers the ones the given test accepts with 200 and
        // then a picture every 50 ms (the raw JPEGs, no multipart), the others with 404, one connection after another.
        private static TcpListener JvcCamera(List<string> requests, Func<string, bool> accept)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            lock (requests) requests.Add(head.ToString());
                            bool ok = accept(head.ToString());
                            var reply = Encoding.ASCII.GetBytes(ok ? "HTTP/1.1 200 OK\r\n\r\n" : "HTTP/1.1 404 Not Found\r\n\r\n");
                            stream.Write(reply, 0, reply.Length);
                            for (; ok; Thread.Sleep(50))
                                stream.Write(Jpeg, 0, Jpeg.Length);
                        }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static SecChannel Channel(TcpListener camera, Guid type, VideoStreamFormats format = VideoStreamFormats.MJPEG)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "virtcam", DevTypeId = type, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
        }

        [Fact]
        public void ServersPluginHostRegistersTheVirtualCameraTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Virtual Camera VirtCam 1.0", types[VirtCam].DevTypeBrandName + " " + types[VirtCam].DevTypeModelName);
            Assert.Equal("Ptz Virtual Ip Camera", types[PtzVirtCam].DevTypeModelName);
            Assert.Equal("JVC VN-(Cxxx, Xxxx, Vxxx, Hxxx)", types[Jvc].DevTypeBrandName + " " + types[Jvc].DevTypeModelName);
        }

        // Starts the channel's main stream and waits for its first frame.
        private static void StreamFirstFrame(TcpListener camera, SecChannel chDef, Action<CameraStreamBase, NewRawFrameEventArgs> check)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames) check(driver, frames[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The JVC channel's JPEG main stream asks for the first stream's pictures at the channel's frame rate and cuts each
        // picture (start to end marker) out of the camera's reply.
        [Fact]
        public void JvcJpegChannelStreamsThePicturesOfApiVideo()
        {
            var requests = new List<string>();
            var camera = JvcCamera(requests, request => true);
            StreamFirstFrame(camera, Channel(camera, Jvc, VideoStreamFormats.Jpeg), (driver, frame) =>
            {
                Assert.Equal("JpegStream", driver.GetType().Name);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /api/video?encode=jpeg(1)&framerate=", requests[0]);
            });
        }

        // A camera that refuses the numbered stream is asked again, on a new connection, for its plain JPEG stream.
        [Fact]
        public void JvcJpegChannelFallsBackToThePlainStreamWhenTheNumberedOneIsRefused()
        {
            var requests = new List<string>();
            var camera = JvcCamera(requests, request => !request.Contains("jpeg(1)"));
            StreamFirstFrame(camera, Channel(camera, Jvc, VideoStreamFormats.Jpeg), (driver, frame) =>
            {
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                lock (requests)
                {
                    Assert.StartsWith("GET /api/video?encode=jpeg(1)&", requests[0]);
                    Assert.StartsWith("GET /api/video?encode=jpeg&framerate=", requests[1]);
                }
            });
        }

        // The VirtCam channel's main stream asks for the camera's root and gives each image part of the multipart reply
        // to the server's main stream.
        [Fact]
        public void VirtCamChannelStreamsTheImagePartsOfTheCamerasRoot()
        {
            var requests = new List<string>();
            var camera = Cam11Tests.Camera(requests, Jpeg, Jpeg);
            StreamFirstFrame(camera, Channel(camera, VirtCam), (driver, frame) =>
            {
                Assert.IsType<MediaFrameStream>(driver);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET / ", requests[0]);
            });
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
