using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    // 006 files with four to eight errors, part mid29 (issues 29-31, session 29): the drivers brought in, each asked for
    // its job against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the HTTP helper logs through the host's log manager
    public class Mid29Tests
    {
        private static string[] Paths(List<string> requests)
        {
            lock (requests) return requests.Select(r => r.Split(' ')[1]).ToArray();
        }

        // CgiPtzController6 (the action.fcgi lens: zoom and focus as af_value 1..600): Reinitialization reads the lens
        // position off get_setup.video.af; a continuous zoom in at full speed goes to 600 from there and is sent by the
        // repeating request until Stop; ZoomWide sends 1.
        [Fact]
        public void CgiPtzController6ReadsTheLensAndSendsZoomTargets()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => path.Contains("get_setup.video.af") ? "zoom=300\r\nfocus=120\r\n" : "OK", requests);
            CgiPtzController6 ptz = null;
            try
            {
                string address = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
                ptz = new CgiPtzController6(address, "admin", "secret");
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                Assert.Equal("/cgi-bin/action.fcgi?api=get_setup.video.af", Paths(requests).Last());

                ptz.ContiniousZoomIn(100);
                const string zoomTele = "/cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=600";
                var watch = Stopwatch.StartNew();
                while (!Paths(requests).Contains(zoomTele) && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(20);
                Assert.True(Paths(requests).Contains(zoomTele), string.Join(" | ", Paths(requests)));
                ptz.Stop();

                // The focus far target lies between the read focus (speed 1) and 600 (speed 100): speed 50 gives 357.
                ptz.ContiniousFocusFar(50);
                const string focus = "/cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=focus&af_value=357";
                watch.Restart();
                while (!Paths(requests).Contains(focus) && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(20);
                Assert.True(Paths(requests).Contains(focus), string.Join(" | ", Paths(requests)));
                ptz.Stop();

                ptz.ZoomWide();
                Assert.Contains("/cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=1", Paths(requests));
            }
            finally
            {
                if (ptz != null)
                    ptz.CleanUp();
                camera.Stop();
            }
        }
    }
}
