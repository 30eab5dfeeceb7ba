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
    // The E-ronix plug-in (006 MideDor.DevCon.Constructs.cs, beside the GTvs plug-in) loaded by the server's plug-in
    // host; a channel made through the registry as the server makes it plays DevicePluginChannelTests' stand-in RTSP
    // camera (the channel's 554 mapped to its port) and takes /cam0_N; its PTZ speaks CGI to a stand-in web camera. All
    // on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class EronixPluginTests
    {
        [Fact]
        public void EronixChannelStreamsCam0Path()
        {
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam0_0 ", GtvsPluginTests.StreamMain(GtvsPluginTests.Eronix, "127.0.0.1", "Cam0RtspStream"));
        }

        // E-ronix PTZ (FwPtzController): a diagonal (right and down) sent as fwptzctr.cgi's code 256.
        [Fact]
        public void EronixPtzSendsTheDiagonalsCode()
        {
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", webRequests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ptz", DevTypeId = GtvsPluginTests.Eronix, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                ((CameraStreamProvider)cameraService).PtzController.ContiniousMove(100, -100);
            }
            finally
            {
                camera.Stop();
            }
            lock (webRequests)
                Assert.Matches(@"^GET /cgi-bin/fwptzctr\.cgi\?FwModId=0&PortId=0&PtzCode=256&PtzParm=\d+&RcvData=NO&FwCgiVer=0x0001 ", webRequests.Last());
        }
    }
}
