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
    // Issues 29-31 (part slots31, session 31): the stream slots the server's channels start, and the drivers the plug-ins
    // fill them with.
    [Collection("LogFacade.LogManager")]
    public class Slots31Tests
    {
        // The server starts a channel's camera motion detector as MdStream when the channel's IsCamMDEnabled is on
        // (RealTimeChannelManager.StartRtChannel); the Beward N series 13xxx type fills the camera's motion detection
        // under MotionDetection only (the name the proxy's processor gates on the same flag). The camera service runs
        // that driver (the first commit's MotionStream), which asks the camera's motion alarms.
        [Fact]
        public void ServersMdStreamRunsTheMotionDetectionDriverABewardTypeRegisters()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "Success", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "n13", DevTypeId = new Guid("4E38AF2B-ADB7-4B8E-B300-C46FCC839EAA"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    IsCamMDEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var channel = new RealTimeCameraChannel(true, true) { CameraService = cameraService, ChannelId = chDef.Id, ChDef = chDef };
                CameraStreamBase driver = null;
                try
                {
                    channel.StartReceivingFrames(ChannelStreamTypes.MdStream);
                    driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MotionDetection);
                    Assert.NotNull(driver);
                    Assert.Equal("MotionStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("GET /cgi-bin/admin/detection?type=motion")); }, 10000),
                        string.Join("|", CopyOf(requests)));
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

        private static string[] CopyOf(List<string> requests)
        {
            lock (requests)
                return requests.ToArray();
        }
    }
}
