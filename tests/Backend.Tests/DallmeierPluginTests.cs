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
    // The Dallmeier plug-in's PTZ, through the channel the plug-in makes from the server's registry, against a stand-in
    // ONVIF camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DallmeierPluginTests
    {
        // The Dallmeier DDZ-4010-SM-HD (found and streamed by ONVIF): its PTZ is the built OnvifPtzController.
        [Fact]
        public void DallmeierDdzPtzGoesHomeOverOnvif()
        {
            var requests = new List<string>();
            var camera = OnvifPluginTests.Camera(requests, OnvifPluginTests.ImagingAnswers);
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
