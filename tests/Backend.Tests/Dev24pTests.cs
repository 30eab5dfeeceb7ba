using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24p (session 18): the detection poller of ObjectDetectionProvider.2.cs on the built
    // HttpStreamSourceBase (the GET of /command/mddata.cgi cut between CR LF CR LF and "--") and JpegImageProvider.cs on
    // the built HttpMediaStreamProviderBase (a multipart GET of /image1 or /image2), against part dev24j's stand-in
    // camera on 127.0.0.1, which serves the request lines it is given and answers any other with 404.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24pTests
    {
        // A camera without zones: the provider posts its default zone (key "1", the whole picture); a streamed part
        // naming zone 1 with a count above zero comes out as motion in that zone.
        private static ConnectionParameters Camera(System.Net.Sockets.TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24p-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The sub-stream asks /image2; each JPEG part of the multipart answer comes out as an MJPEG frame holding it.
        [Fact]
        public void JpegImageProviderStreamsEachJpegPartAsAFrame()
        {
            var picture = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\n\r\n").Concat(picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part, new[] { "GET /image2 HTTP/1.1" });
            try
            {
                var driver = new JpegImageProvider(Camera(camera), new SubStreamParameters(StreamTypes.Extra) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
                var frames = new List<Gardalor.Frames.Video.RawMJPEGFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((Gardalor.Frames.Video.RawMJPEGFrame)args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var data = frames[1].UndecodedRefData;
                    Assert.Equal(picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.Equal("GET /image2 HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void ObjectDetectionProviderReportsMotionInTheDefaultZoneItPosted()
        {
            var part = Encoding.ASCII.GetBytes("--boundary\r\nContent-Type: text/plain\r\n\r\nObjectDetection1=1\r\n");
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=boundary", part, new[] { "GET /command/mddata.cgi HTTP/1.1" });
            try
            {
                var driver = new ObjectDetectionProvider(Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var events = new List<MotionDetectedDeviceEvent>();
                driver.EventReceived += (sender, args) => { lock (events) if (args.Event is MotionDetectedDeviceEvent e) events.Add(e); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events) Assert.Equal(new[] { new Rect(0, 0, 1, 1) }, events[0].Rects);
                // The post is written and the socket closed without a reply read, so the camera logs it on its own thread.
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Contains("POST /command/objectdetection.cgi HTTP/1.1"); }, 10000));
                lock (requests)
                {
                    Assert.Equal("GET /command/inquiry.cgi?inq=objectdetection HTTP/1.1", requests[0]);
                    Assert.Contains("GET /command/mddata.cgi HTTP/1.1", requests);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
