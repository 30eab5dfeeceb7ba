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
    // The HiQ plug-in (006 MideDor.HiQ.cs) loaded by the server's plug-in host, and a JPEG channel of its type made
    // through the registry as the server makes it (as EcholotPluginTests makes its channels), its main stream streaming
    // from a stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class HiQPluginTests
    {
        // A HiQ camera's JPEG channel: TCAM2mjpegFixedDriver asks the camera for /mjpeg.
        [Fact]
        public void HiQChannelStreamsTheJpegOfMjpeg()
        {
            var requests = EcholotPluginTests.StreamMainJpegChannel(EcholotPluginTests.HiQ, 1, typeof(TCAM2mjpegFixedDriver), "/mjpeg");
            lock (requests) Assert.StartsWith("GET /mjpeg ", requests[0]);
        }
    }
}
