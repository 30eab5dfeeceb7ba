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
    public class DallmeierPluginTests
    {
        // The Dallmeier DDZ-4010-SM-HD (found and streamed by ONVIF): its PTZ is the built OnvifPtzController.
        [Fact]
        public void DallmeierDdzPtzGoesHomeOverOnvif()
        {
            var requests = new List<string>();
            var camera = OnvifPluginTests.Camera(requests, OnvifPluginTests.Answers2);
            try
            {
                var ptz = SigmaPluginTests.Channel(DallmeierPlugin.DDF_3000_TYPE_GUID, camera, VideoStreamFormats.MJPEG).GetPtzController();
                Assert.Equal("OnvifPtzController", ptz.GetType().Name);
                ptz.Reinitialization();
                ptz.MoveToHome();
                lock (requests) Assert.StartsWith("/onvif/ptz GotoHomePosition ", requests.Last());
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
