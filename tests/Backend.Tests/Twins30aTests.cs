using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part twins30a (issues 29-31): written classes joined to the first-commit classes that do their work.
    [Collection("LogFacade.LogManager")]
    public class Twins30aTests
    {
        // A channel with its inputs processed (isIOProcessingOn), addressed by the stand-in's host and port.
        private static ConnectionParameters Camera(TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "twins30a-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The Samsung WiseNet inputs stream polls the camera's eventstatus.cgi and reads its "AlarmInput.n" lines with the
        // first-commit DigitalPortParser (the parser of the same page's "AlarmOutput.n" lines): input 2 raised when True.
        [Fact]
        public void SamsungWiseNetInputsStreamRaisesTheAlarmInputOfTheEventStatus()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "Channel.0.Motion=False\r\nAlarmInput.1=False\r\nAlarmInput.2=True\r\nAlarmOutput.1=False\r\n", requests);
            var stream = new MideDor.DevCon.Samsung.Cameras.WiseNet.IO.Samsung_WiseNet_AlarmSubStream(Camera(camera), new SubStreamParameters(StreamTypes.Main));
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            stream.EventReceived += (sender, args) =>
            {
                var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (ev != null) lock (events) events.Add(ev);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 1); }, 10000), string.Join("|", requests.ToArray()));
                lock (events) Assert.Contains(events, e => e.InputNumber == 2 && e.Level == 1);
                lock (events) Assert.DoesNotContain(events, e => e.InputNumber == 1 && e.Level == 1);
                lock (requests) Assert.StartsWith("GET /stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=check ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }
    }
}
