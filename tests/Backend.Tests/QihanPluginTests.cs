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
    // Issues 24, 29-31 (part shells25, session 25): the written classes that did no work, joined to the built classes doing
    // it or mended, each through the channel its plug-in makes from the server's registry (or its driver), against
    // stand-ins on 127.0.0.1: the Sigma PTZ and outputs, the Cisco CIVS-IPC-2935's, the Dallmeier DDZ's, the Tantos SDW's and
    // the Qihan camera's PTZ.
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
