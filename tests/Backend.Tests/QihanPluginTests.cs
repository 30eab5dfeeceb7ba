using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Qihan camera driver's PTZ, through the driver's own PTZ controller against a stand-in HTTP camera on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class QihanPluginTests
    {
        // The Qihan driver's PTZ goes to the channel's PTZ port (key 5000), not its web port.
        [Fact]
        public void QihanPtzGoesHomeOnThePtzPort()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:1", 1, Guid.Empty, false, false, false, false, "admin",
                    "secret", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo> { { 5000, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                    null, null, null, false, false, false);
                var ptz = new QihanCamera(conParams, new SubStreamParameters(StreamTypes.Main)).CreatePtzController();
                ptz.Reinitialization();
                ptz.MoveToHome();
                Assert.Equal(new[] { "GET /cgi-bin/com/ptz.cgi?move=home" }, SigmaPluginTests.Lines(requests));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
