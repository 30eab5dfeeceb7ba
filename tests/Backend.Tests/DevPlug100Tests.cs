using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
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
    // Issues 24, 29-31 (part dlink24, session 24): the D-Link plug-in (006 MacroscopPlugin36.cs) loaded by the server's
    // plug-in host, and its DCS-900 MJPEG driver (VideoCgiStream.cs) streaming from a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class DevPlug100Tests
    {
        private const string Dcs900Type = "49D4387D-A7BC-4BB2-B727-FBA04D4A5869";
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 7, 1, 0xFF, 0xD9 };

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // A camera's HTTP server on loopback: notes each request and answers with an endless multipart JPEG stream.
        private static TcpListener MjpegCamera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            lock (requests) requests.Add(ReadRequest(stream));
                            try
                            {
                                var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=push\r\n\r\n");
                                stream.Write(head, 0, head.Length);
                                var part = Encoding.ASCII.GetBytes("--push\r\nContent-Type: image/jpeg\r\n\r\n").Concat(Jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                                for (;; Thread.Sleep(50))
                                    stream.Write(part, 0, part.Length);
                            }
                            catch (IOException) { } // the driver hung up
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A camera's CGI server on loopback: notes "path" of each request, one a connection, and answers with the text
        // the responder gives for it.
        private static TcpListener CgiCamera(List<string> requests, Func<string, string> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string path = ReadRequest(stream).Split(' ')[1];
                            lock (requests) requests.Add(path);
                            string text = answer(path);
                            var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The NIPCA PTZ driver (DLinkPtzDevice.cs): a camera answering /cgi/ptdc.cgi?command=get_pos is the newer model,
        // moved by steps and sent home through ptdc.cgi; its zoom is taken from ptz_info.cgi's zmin/zmax.
        [Fact]
        public void NipcaPtzOfTheNewerModelStepsAndGoesHomeThroughPtdc()
        {
            var requests = new List<string>();
            var camera = CgiCamera(requests, path => path.Contains("ptz_info") ? "zmin=0\nzmax=10" : path.Contains("get_pos") ? "posX=0" : "");
            try
            {
                var ptz = new DLinkPtzDevice("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "admin", "secret");
                ptz.Reinitialization();
                var caps = ptz.GetCapabilities();
                Assert.True(caps.ZoomSupports);
                Assert.Equal(Gardalor.IpDevices.PTZ.PanTiltDirection.None, caps.SupportedContiniousMoveDirections);
                Assert.True((caps.SupportedStepMoveDirections & Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight) != 0);
                ptz.StepMove(3, -40);
                ptz.MoveToHome();
                lock (requests)
                {
                    Assert.Equal("/cgi/ptdc.cgi?command=set_relative_pos&posX=15&posY=-15", requests[requests.Count - 2]);
                    Assert.Equal("/cgi/ptdc.cgi?command=go_home", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The older model (no answer to get_pos) moves continuously through ptz_direction.cgi, and its Stop halts the
        // last continuous action: direction=stop after a move.
        [Fact]
        public void NipcaPtzOfTheOlderModelMovesContinuouslyAndStops()
        {
            var requests = new List<string>();
            var camera = CgiCamera(requests, path => "");
            try
            {
                var ptz = new DLinkPtzDevice("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "admin", "secret");
                ptz.Reinitialization();
                Assert.False(ptz.GetCapabilities().ZoomSupports);
                ptz.ContiniousMove(-5, 5);
                ptz.Stop();
                lock (requests)
                {
                    Assert.Equal("/config/ptz_direction.cgi?direction=upleft&speed=5", requests[requests.Count - 2]);
                    Assert.Equal("/config/ptz_direction.cgi?direction=stop", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void ServersPluginHostRegistersTheDLinkTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("D-Link DCS-900", types[new Guid(Dcs900Type)].DevTypeBrandName + " " + types[new Guid(Dcs900Type)].DevTypeModelName);
            Assert.Equal("DVS-310-1", types[new Guid("3C9E2FB9-FF0E-4A50-B539-E92F8A84D569")].DevTypeModelName);
        }

        // HTTP/MJPEG: a DCS-900 channel reads the camera's picture stream at /VIDEO.CGI (port of the address) and cuts
        // each picture out of it for the main stream.
        [Fact]
        public void Dcs900ChannelStreamsTheCamerasVideoCgi()
        {
            var requests = new List<string>();
            var camera = MjpegCamera(requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(Dcs900Type),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
            };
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
                Assert.Equal("VideoCgiStream", driver.GetType().Name); // internal to the library
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /VIDEO.CGI ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
