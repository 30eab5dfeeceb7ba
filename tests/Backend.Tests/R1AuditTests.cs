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
    // Issues 29-31 (part r1, session 38): the Beward plug-in's repointed aliases, each through the registry as the server
    // makes the channel, against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class R1AuditTests
    {
        // The N(1xxx, 7000) and N(1xx, ..., 37210) types' motion slots (BewardNMotionSubStream/BewardNSeriesMotionSubStream)
        // run the Beward N-series motion stream, which asks the camera's motion alarms, when the server starts MdStream.
        [Theory]
        [InlineData("43CB7EA1-E072-4875-82A4-4E54E3E43FF8")]
        [InlineData("7080D50A-E824-4F06-AA48-2232F5F9C45E")]
        public void NSeriesMdStreamAsksTheCamerasMotionAlarms(string devType)
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "Success", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "n-md", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsCamMDEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var channel = new RealTimeCameraChannel(true, true) { CameraService = cameraService, ChannelId = chDef.Id, ChDef = chDef };
                CameraStreamBase driver = null;
                try
                {
                    channel.StartReceivingFrames(ChannelStreamTypes.MdStream);
                    driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MotionDetection);
                    Assert.IsType<MotionStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("GET /cgi-bin/admin/detection?type=motion")); }, 10000),
                        string.Join("|", Copy(requests)));
                }
                finally
                {
                    LiveStreamStop.Await(channel.Dispose, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        private static string[] Copy(List<string> requests)
        {
            lock (requests)
                return requests.ToArray();
        }
    }
}
