using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part devPlug35 (session 21): of MacroscopPlugin46's (Compro) closure, its input stream
    // EventViewerStream (006 ProvTrassirEvents.cs, on LegacyFrameProvider's hooks) against Dev5moTests' web camera on
    // 127.0.0.1; the plug-in itself stays out (README).
    [Collection("LogFacade.LogManager")]
    public class DevPlug35Tests
    {
        private const string ImageCell = "<td bgcolor=\"#EEEFEF\" class=\"style2\"><span class=\"content_title\">Image</span></td></tr>";

        // The event viewer's row: the state text in the second "class" piece, the entry's number in the seventh.
        private static string Page(string state)
        {
            return "<table>\r\n" + ImageCell + "\r\n<tr><td class=\"x\"><span class=\"content\">" + state + "</span></td><td class=\"x\"></td>" +
                "<td class=\"x\"></td><td class=\"x\"><span class=\"content\">3</span></td></tr>\r\n</table>\r\n";
        }

        // The first read of /cgi-bin/event/event_viewer.cgi?trigger=1 is the baseline; when entry 3's state text changes
        // on the next read, input 3 is reported at level 1 (the base counts inputs from 1: number 4).
        [Fact]
        public void EventViewerStreamReportsAnInputWhenItsEntryChangesState()
        {
            var requests = new List<string>();
            int reads = 0;
            var camera = Dev5moTests.HttpCamera(path => Page(Interlocked.Increment(ref reads) == 1 ? "Closed" : "Open"), requests);
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devplug35-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new EventViewerStream(conParams, new SubStreamParameters(StreamTypes.Main));
            InputSignalLevelChangedDeviceEvent input = null;
            var seen = new ManualResetEventSlim();
            driver.EventReceived += (sender, args) =>
            {
                var ev = args.Event as InputSignalLevelChangedDeviceEvent;
                if (ev != null && input == null) { input = ev; seen.Set(); }
            };
            try
            {
                driver.StartSessionInternal();
                Assert.True(seen.Wait(15000), string.Join("|", requests));
                Assert.Equal(4, input.InputNumber);
                Assert.Equal(1, input.Level);
                lock (requests) Assert.StartsWith("GET /cgi-bin/event/event_viewer.cgi?trigger=1 ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }
    }
}
