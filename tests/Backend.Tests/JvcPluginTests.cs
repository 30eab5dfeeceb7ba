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
    // The JVC plug-in (006 JvcPlugin.cs) loaded by the server's plug-in host: its JPEG channel, made through the
    // registry as the server makes it, asks a stand-in camera's /api/video for pictures (JpegStream of
    // MediaClientJpeg.cs); and the JVC cameras' PTZ controller (PtzController6, joined to 003's PtzControllerBase); all
    // against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class JvcPluginTests
    {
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
                                stream.Write(VirtualCameraPluginTests.Jpeg, 0, VirtualCameraPluginTests.Jpeg.Length);
                        }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The JVC channel's JPEG main stream asks for the first stream's pictures at the channel's frame rate and cuts each
        // picture (start to end marker) out of the camera's reply.
        [Fact]
        public void JvcJpegChannelStreamsThePicturesOfApiVideo()
        {
            var requests = new List<string>();
            var camera = JvcCamera(requests, request => true);
            VirtualCameraPluginTests.StreamFirstFrame(camera, VirtualCameraPluginTests.Channel(camera, VirtualCameraPluginTests.Jvc, VideoStreamFormats.Jpeg), (driver, frame) =>
            {
                Assert.Equal("JpegStream", driver.GetType().Name);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(VirtualCameraPluginTests.Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /api/video?encode=jpeg(1)&framerate=", requests[0]);
            });
        }

        // A camera that refuses the numbered stream is asked again, on a new connection, for its plain JPEG stream.
        [Fact]
        public void JvcJpegChannelFallsBackToThePlainStreamWhenTheNumberedOneIsRefused()
        {
            var requests = new List<string>();
            var camera = JvcCamera(requests, request => !request.Contains("jpeg(1)"));
            VirtualCameraPluginTests.StreamFirstFrame(camera, VirtualCameraPluginTests.Channel(camera, VirtualCameraPluginTests.Jvc, VideoStreamFormats.Jpeg), (driver, frame) =>
            {
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                lock (requests)
                {
                    Assert.StartsWith("GET /api/video?encode=jpeg(1)&", requests[0]);
                    Assert.StartsWith("GET /api/video?encode=jpeg&framerate=", requests[1]);
                }
            });
        }

        // PtzController6: initialisation sets the three motion speeds, then keeps as presets only the positions 1..19 the
        // camera calls registered; a preset index goes to that position's number.
        [Fact]
        public void PtzController6KeepsRegisteredPositionsAsPresets()
        {
            var requests = new List<string>();
            var camera = EverFocusPluginTests.Camera(requests, path => "a\r\nb\r\nc\r\nd\r\nstatus=" +
                (path.Contains("position(2)") || path.Contains("position(5)") ? "registered" : "free") + "\r\n");
            try
            {
                var ptz = new PtzController6(EverFocusPluginTests.Address(camera), "admin", "admin");
                ptz.Reinitialization();
                Assert.Equal(new[] { "2", "5" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                lock (requests)
                {
                    Assert.Equal(3 + 19 + 1, requests.Count);
                    Assert.Equal("GET /api/param?camera.motion.pan.speed=100", requests[0]);
                    Assert.Equal("GET /api/param?camera.position(5).status=goto", requests[requests.Count - 1]);
                }
            }
            finally { camera.Stop(); }
        }

        // PtzController6: a step move of zero pan and zero tilt steps sends the camera nothing.
        [Fact]
        public void PtzController6SendsNothingForAStepMoveOfNoSteps()
        {
            var requests = new List<string>();
            var camera = EverFocusPluginTests.Camera(requests, path => "");
            try
            {
                var ptz = new PtzController6(EverFocusPluginTests.Address(camera), "admin", "admin");
                ptz.StepMove(0, 0);
                lock (requests)
                    Assert.Empty(requests);
            }
            finally { camera.Stop(); }
        }
    }
}
