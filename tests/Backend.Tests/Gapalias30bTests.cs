using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part gapalias30b, session 30): the Panasonic plug-in's (MacroscopPlugin11) WJ series hands the service
    // its own alarm outputs (PanasonicWjAlarmSource, declared nowhere), which the first commit sets apart from the simple
    // provider of the single cameras; it is the built terminal-numbered iPro outputs controller, against a stand-in
    // camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Gapalias30bTests
    {
        private static readonly Guid WjSeries = new Guid("67476926-B8EC-4937-B7A6-B21B56E69D67");

        // The WJ service's outputs read the unit's terminals from /cgi-bin/getdata (ATRMINn,"2": alarm output n) and
        // switch the second output through /cgi-bin/alarm_out naming its terminal 2.
        [Fact]
        public void WjSeriesOutputsNameTheTerminalTheyDrive()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line =>
                line.StartsWith("GET /cgi-bin/getdata") ? "ATRMIN1,\"2\"\r\nATRMIN2,\"2\"\r\nATRMIN3,\"3\"\r\n" : "OK"))
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[WjSeries]
                    .GetCameraService(camera.Connection(), new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG } });
                var outputs = service.DigitalOutputsController;
                outputs.Reinitialization();
                outputs.SetOutput(1, 1);

                string[] requests;
                lock (camera.Requests)
                {
                    requests = camera.Requests.ToArray();
                }
                Assert.True(requests.Length == 2, string.Join(" | ", requests));
                Assert.StartsWith("GET /cgi-bin/getdata ", requests[0]);
                Assert.StartsWith("POST /cgi-bin/alarm_out ", requests[1]);
                Assert.EndsWith("alarm_trm=latch&initial=open&alarm_outnum=2", requests[1]);
            }
        }
    }
}
