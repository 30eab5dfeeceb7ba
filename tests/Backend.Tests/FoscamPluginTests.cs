using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Foscam plug-in loaded by the server's plug-in host: a channel of its type made through the registry as the
    // server makes it, its driver streaming from a stand-in MJPEG camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class FoscamPluginTests
    {
        // A camera's MJPEG page on loopback: notes the request and answers with a multipart stream, a JPEG part every
        // 50 ms until the driver hangs up.
        private static TcpListener MjpegCamera(byte[] jpeg, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        lock (requests) requests.Add(DevicePluginChannelTests.ReadRequest(stream));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\n\r\n").Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                        for (;; Thread.Sleep(50))
                            stream.Write(part, 0, part.Length);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // HTTP/MJPEG: the Foscam type's FoscamVideoStream reads the camera's /videostream.cgi multipart stream on the
        // channel's address and gives each JPEG part to the server's main stream.
        [Fact]
        public void FoscamChannelStreamsTheHttpCamerasJpegPictures()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = MjpegCamera(jpeg, requests);
            var cameraService = DevicePluginChannelTests.Channel(new Guid("F6CBC668-8411-41AC-817B-A063CAA79027"), VideoStreamFormats.MJPEG,
                new Dictionary<int, int>(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
            CameraStreamBase driver = null;
            try
            {
                var frame = DevicePluginChannelTests.FirstMainFrame(cameraService, out driver);
                Assert.Equal("FoscamVideoStream", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /videostream.cgi ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
