using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Mobotix plug-in (the fuller 006 MobotixPlugin.cs, whose MJPEG format takes the place of the older
    // MobotixPlugin.3.cs's MPEG-4 one) loaded by the server's plug-in host, and channels of its type streaming the
    // camera's JPEG pictures through MobotixMjpegSubStream (on JpegSubStream, on the built CommonCameraStream), its
    // MxPEG pictures and its alarm inputs, from stand-in cameras on 127.0.0.1. The stream's camera settings and the PTZ
    // controller (MobotixPtzController) are made as the plug-in makes them, against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class MobotixPluginTests
    {
        private static readonly Guid MobotixType = new Guid(MobotixPlugin.DeviceTypeGuidText);

        // A stand-in camera: answers the first request with a multipart reply of the given JPEG pictures, each part with
        // its Content-Length (the driver asks "needlength"), and keeps the connection open.
        private static TcpListener Camera(List<string> requests, params byte[][] parts)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var s = c.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int b = s.ReadByte();
                            if (b < 0) break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()));
                        var reply = new MemoryStream();
                        byte[] h = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace;boundary=frame\r\n\r\n");
                        reply.Write(h, 0, h.Length);
                        foreach (byte[] p in parts)
                        {
                            h = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + p.Length + "\r\n\r\n");
                            reply.Write(h, 0, h.Length);
                            reply.Write(p, 0, p.Length);
                            reply.Write(new byte[] { 13, 10 }, 0, 2);
                        }
                        s.Write(reply.ToArray(), 0, (int)reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The type registered by the host with its three formats; its MJPEG format maps the server's main stream to MobotixMjpegSubStream,
        // which asks the camera's full-size fast stream with part lengths and hands each JPEG part (FF D8 ...) to the
        // server's main stream as an MJPEG frame.
        [Fact]
        public void MobotixChannelStreamsTheCamerasJpegPicturesFromFastStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Mobotix", registry.DevTypes[MobotixType].DevTypeBrandName);
            Assert.True(registry.RtfrReferences[MobotixType].ContainsKey(VideoStreamFormats.MJPEG));
            Assert.True(registry.RtfrReferences[MobotixType].ContainsKey(VideoStreamFormats.H264));
            Assert.True(registry.RtfrReferences[MobotixType].ContainsKey(VideoStreamFormats.MxPEG));

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = Camera(requests, jpeg, jpeg);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = MobotixType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MobotixMjpegSubStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                lock (requests) Assert.StartsWith("GET /control/faststream.jpg?stream=full&needlength", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The MxPEG format (MobotixCamMjpegImageTransport): the camera's MxPEG fast stream with part lengths; a part whose
        // picture is followed by its sound (FF D9 FF ED, a 16-byte trailer, then G.711 A-law) gives the picture alone as
        // the main stream's video.
        [Fact]
        public void MobotixMxpegChannelCutsThePictureOffItsSound()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var part = new List<byte>(jpeg) { 0xFF, 0xED };
            part.AddRange(new byte[14]);
            part.AddRange(new byte[160]);
            var requests = new List<string>();
            var camera = Camera(requests, part.ToArray(), part.ToArray());
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = MobotixType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MxPEG, IsUsingCamResolutionSetting = true }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MobotixCamMjpegImageTransport>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Exists(f => f.StreamType == ChannelStreamTypes.SubStreamA); }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                    Assert.Equal(jpeg.Length, frames.Find(f => f.StreamType == ChannelStreamTypes.SubStreamA).Frame.UndecodedRefData.Length);
                lock (requests) Assert.StartsWith("GET /control/faststream.jpg?stream=MxPEG&needlength&fps=0.00&framestep=1&iframerefresh=4 ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The alarm stream (MobotixAlarmSubStream, the type's inputs slot) polls the camera's signal inputs through the
        // remote-control CGI and raises each input by its bit of the answer's hex mask (bit 0 the first input).
        [Fact]
        public void MobotixAlarmStreamRaisesTheInputsOfTheCamerasMask()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "0x05", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = MobotixType, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.IO);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
            try
            {
                Assert.IsType<MideDor.DevCon.Mobotix.Models.MobotixCam.Alarm.MobotixAlarmSubStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 8; }, 10000), string.Join("|", requests.ToArray()));
                lock (events)
                    Assert.Equal("1=1 2=0 3=1 4=0 5=0 6=0 7=0 8=0", string.Join(" ", events.Take(8).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => x)));
                lock (requests) Assert.StartsWith("GET /control/rcontrol?action=getinput ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                web.Stop();
            }
        }

        // The camera's web server on loopback: answers each GET with "OK", one request a connection; keeps each request line.
        private static TcpListener WebServer(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            var head = new List<byte>();
                            while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Add((byte)b);
                            }
                            string request = Encoding.ASCII.GetString(head.ToArray());
                            lock (requests) requests.Add(request.Split('\r')[0]);
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The type's settings of an MJPEG stream (MobotixMjpegSubStream.SetCameraSettings): with only the compression not
        // taken from the camera, one command sets reduced_mode by the level's band: up to 3 gives -1, 4 to 6 gives 0, 7 up
        // to the range's top gives 1, a level past the range 0.
        [Theory]
        [InlineData(2, "-1")]
        [InlineData(5, "0")]
        [InlineData(8, "1")]
        [InlineData(12, "0")]
        public void MobotixSettingsSetTheReducedModeOfTheCompressionsBand(int level, string mode)
        {
            var requests = new List<string>();
            var server = WebServer(requests);
            try
            {
                string address = "127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), address, 1, MobotixType, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = VideoStreamFormats.MJPEG, IsUsingCamResolutionSetting = true, IsUsingCamFrameRateSetting = true,
                    CompressionLevel = level, CompressionRange = new CompressionRange(1, 10)
                };
                Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[MobotixType].SetDeviceParameters(conParams, subParams));
                // The HTTP version is left out: Mono keeps the version a former server on this (reused) port answered with.
                lock (requests)
                    Assert.StartsWith("GET /control/control?set&section=general&reduced_mode=" + mode + " HTTP/1.", Assert.Single(requests));
            }
            finally
            {
                server.Stop();
            }
        }

        internal static string Last(List<string> requests)
        {
            lock (requests) return requests[requests.Count - 1];
        }

        // MobotixPtzController (made by MobotixPlugin.2): sixteen views, a view loaded as 1-based, moves and zooms as
        // relative clicks on /control/click.cgi with the camera's login.
        [Fact]
        public void MobotixPtzControllerLoadsViewsAndMovesByClicks()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var ptz = new MobotixPtzController(DeviceStreamsTests.CameraWithPorts(camera));
                ptz.Reinitialization();
                Assert.Equal(16, ptz.GetPresetsNames().Length);
                ptz.SetPresetPosition(0);
                Assert.StartsWith("GET /control/click.cgi?loadview=1 ", Last(requests));
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), Last(requests));
                ptz.ContiniousMove(5, -3);
                Assert.StartsWith("GET /control/click.cgi?moverel&x=5&y=-3 ", Last(requests));
                ptz.ContiniousZoomOut(4);
                Assert.StartsWith("GET /control/click.cgi?zoomrel=-4 ", Last(requests));
                ptz.ContiniousZoomOut(0);
                Assert.StartsWith("GET /control/click.cgi?zoomrel=0 ", Last(requests));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
