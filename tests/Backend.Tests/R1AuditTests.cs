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

        // The BD series' inputs slot (Beward_BD_IO_SubStream) is the Beward inputs poll, on the same param.cgi/io CGI pair as
        // the type's own outputs controller BewardDigitalIo: the inputs counted, their states asked and raised.
        [Fact]
        public void BdSeriesInputsStreamPollsTheBewardInputsCgi()
        {
            var requests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/admin/param.cgi?action=list&group=Input", "NbrOfInputs=2\r\n" },
                { "/cgi-bin/io/input.cgi?checkactive=1,2", "input1=0\r\ninput2=1\r\n" }
            }, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bd-io", DevTypeId = new Guid("EB0442F7-99AE-40e1-B189-55B6F8D4282D"),
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.IO);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
            try
            {
                Assert.IsType<CameraStreaming.InputAlarmSubStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 1; }, 10000), string.Join("|", Copy(requests)));
                lock (events) Assert.Equal(new[] { "1:0", "2:1" }, events.Take(2).Select(e => e.InputNumber + ":" + e.Level));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                web.Stop();
            }
        }

        private static string[] Copy(List<string> requests)
        {
            lock (requests)
                return requests.ToArray();
        }
    }
}
