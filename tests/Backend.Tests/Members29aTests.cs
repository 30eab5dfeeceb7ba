using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part members29a, session 29): the LTV T series' two alarm outputs (006 DigitalOutputsController.cs,
    // in as LtvTSeriesOutputsController: the built DigitalOutputsController.3.cs is the serial DVR channel's) through
    // LtvCameraClient's camget/camset CGI, against a stand-in camera on 127.0.0.1.
    public class Members29aTests
    {
        // A camera answering camget: the idle states (output 1 normally closed, output 2 normally open) give two outputs;
        // the states read open/open report output 1 active (away from its closed idle) and output 2 not; switching the
        // second output on writes trigger=on for the camera's output 2.
        [Fact]
        public void TSeriesOutputsReadIdleStatesAndSwitchTheCamerasOutputTwo()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line =>
                line.Contains("fw_version") ? "{\"ipcam.system.information.fw_version\":[\"ok\", \"V2.1\"]}"
                : line.Contains("idle_state") ? "{\"ipcam.event.sink.alarm_out.1.idle_state\":[\"ok\", \"nc\"], \"ipcam.event.sink.alarm_out.2.idle_state\":[\"ok\", \"no\"]}"
                : line.Contains(".status") ? "{\"ipcam.event.sink.alarm_out.1.status\":[\"ok\", \"open\"], \"ipcam.event.sink.alarm_out.2.status\":[\"ok\", \"open\"]}"
                : "{\"ipcam.event.sink.alarm_out.2.trigger\":[\"ok\"]}"))
            {
                Gardalor.IpDevices.IO.IDigitalOutputsController outputs = new LtvTSeriesOutputsController(camera.Connection());
                outputs.Reinitialization();
                var states = outputs.GetOutputsStates();
                outputs.SetOutput(1, 1);

                string[] requests;
                lock (camera.Requests)
                {
                    requests = camera.Requests.ToArray();
                }
                Assert.Equal(2, outputs.GetCapabilities().OutputsCount);
                Assert.Equal(new[] { "0:1", "1:0" }, states.Select(p => p.Index + ":" + p.Value).ToArray());
                Assert.True(requests.Length == 4, string.Join(" | ", requests));
                Assert.StartsWith("GET /cgi-bin/camget?ipcam.system.information.fw_version ", requests[0]);
                Assert.StartsWith("GET /cgi-bin/camget?ipcam.event.sink.alarm_out.1.idle_state&ipcam.event.sink.alarm_out.2.idle_state", requests[1]);
                Assert.StartsWith("GET /cgi-bin/camget?ipcam.event.sink.alarm_out.1.status&ipcam.event.sink.alarm_out.2.status", requests[2]);
                Assert.StartsWith("GET /cgi-bin/camset?ipcam.event.sink.alarm_out.2.trigger=on", requests[3]);
            }
        }
    }
}
