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
    // Part r4 (issues 29-31, session 38): the LTV T series' one detection stream, which the plug-in maps to both its
    // detection and its alarm-input slots (006 LtvCameraPlugin.cs), is the shared ONVIF event stream OnvifLiveStream:
    // started for the inputs slot it pulls Dev24vTests' stand-in ONVIF camera (127.0.0.1, port 0) and raises the input.
    [Collection("LogFacade.LogManager")]
    public class Alias38r4Tests
    {
        private static readonly Guid TSeries = new Guid("EE9B2020-0685-4EBF-A6F4-30E8129EF9D5");

        [Fact]
        public void LtvTSeriesInputsSlotRaisesTheCamerasOnvifDigitalInput()
        {
            var answers = new Dictionary<string, string>(Dev24vTests.MotionAnswers)
            {
                ["PullMessages"] = "<PullMessagesResponse xmlns=\"http://www.onvif.org/ver10/events/wsdl\"><CurrentTime>2024-05-06T01:02:04Z</CurrentTime>"
                    + "<TerminationTime>2024-05-06T01:12:04Z</TerminationTime><n:NotificationMessage xmlns:n=\"http://docs.oasis-open.org/wsn/b-2\">"
                    + "<n:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">tns1:Device/Trigger/DigitalInput</n:Topic><n:Message>"
                    + "<tt:Message UtcTime=\"2024-05-06T01:02:04Z\"><tt:Source><tt:SimpleItem Name=\"InputToken\" Value=\"DI_1\"/></tt:Source><tt:Data>"
                    + "<tt:SimpleItem Name=\"LogicalState\" Value=\"true\"/></tt:Data></tt:Message></n:Message></n:NotificationMessage></PullMessagesResponse>",
            };
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, answers, 0);
            try
            {
                var types = ((Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[TSeries].GetCameraService(
                    new SecChannel { Id = Guid.NewGuid(), DevTypeId = TSeries, Ip = "127.0.0.1" }.ExtractConnectionParameters(),
                    new[] { new SubStreamParameters(StreamTypes.Main) })).StreamProviderTypes;
                Assert.Equal(typeof(OnvifLiveStream), types[ChannelStreamTypes.MdStream]);
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv-t", DevTypeId = TSeries, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsIOProcessingOn = true, ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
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
                    Assert.IsType<OnvifLiveStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 1); }, 15000),
                        string.Join("|", requests.Select(r => r.Split(' ')[0])));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
