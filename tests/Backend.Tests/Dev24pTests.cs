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
    // HttpStreamSourceBase (the GET of /command/mddata.cgi cut between CR LF CR LF and "--") against part dev24j's
    // stand-in camera on 127.0.0.1, which answers the zone inquiry and the zone post with 404 and streams zone parts.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24pTests
    {
        // A camera without zones: the provider posts its default zone (key "1", the whole picture); a streamed part
        // naming zone 1 with a count above zero comes out as motion in that zone.
        [Fact]
        public void ObjectDetectionProviderReportsMotionInTheDefaultZoneItPosted()
        {
            var part = Encoding.ASCII.GetBytes("--boundary\r\nContent-Type: text/plain\r\n\r\nObjectDetection1=1\r\n");
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=boundary", part, new[] { "GET /command/mddata.cgi HTTP/1.1" });
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24p-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new ObjectDetectionProvider(conParams, new SubStreamParameters(StreamTypes.Main));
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
