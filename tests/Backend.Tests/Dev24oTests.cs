using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev24o (session 18): the HTTP/MJPEG stream providers on the built HTTP classes
    // (MjpegFrameReceiver: HttpStreamClient read by HttpMultipartParser; CgiJpegStreamProvider: HttpStreamSourceBase cut
    // between the JPEG markers) against part dev24j's stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24oTests
    {
        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        private static List<RawMJPEGFrame> Play(string typeName, TcpListener camera, bool multiChannel, int channel)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24o-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, channel, Guid.Empty, multiChannel, false, false, false,
                "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(StreamTypes.Main));
            var frames = new List<RawMJPEGFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((RawMJPEGFrame)args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
            }
            return frames;
        }

        private static void AssertPicture(RawMJPEGFrame frame)
        {
            var data = frame.UndecodedRefData;
            Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
        }

        // /mjpeg.cgi answered with multipart/x-mixed-replace: each part's JPEG comes out as one MJPEG frame.
        [Fact]
        public void MjpegFrameReceiverDeliversEachPartOfTheMultipartStreamAsAFrame()
        {
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part, new[] { "GET /mjpeg.cgi HTTP/1.1" });
            try
            {
                var frames = Play("MjpegFrameReceiver", camera, false, 1);
                lock (frames) AssertPicture(frames[1]);
                lock (requests) Assert.Equal("GET /mjpeg.cgi HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A multi-channel server is asked /cgi-bin/video.jpg for the channel's number; its JPEG stream is cut into frames.
        [Fact]
        public void CgiJpegStreamProviderAsksAMultiChannelServerForTheChannelsPicture()
        {
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "image/jpeg", Picture, new[] { "GET /cgi-bin/video.jpg?cam=3 HTTP/1.1" });
            try
            {
                var frames = Play("CgiJpegStreamProvider", camera, true, 3);
                lock (frames) AssertPicture(frames[1]);
                lock (requests) Assert.Equal("GET /cgi-bin/video.jpg?cam=3 HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
