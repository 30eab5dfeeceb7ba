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
    // Devices (issues 24, 29-31), part devPlug28 (session 21): the Echolot (006 Plugin.Echolot.cs) and HiQ
    // (006 MideDor.HiQ.cs) plug-ins loaded by the server's plug-in host, and a JPEG channel of each made through the
    // registry as the server makes it, its main stream streaming from DeviceStreamsTests' web camera on 127.0.0.1.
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
