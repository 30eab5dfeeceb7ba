using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    // The D-Link PTZ drivers of 006_MideDor/src/MideDor (CgiPtzDriver, LegacyPtzDriver: the PTZ that MacroscopPlugin36
    // gives its DCS-3420/66xx cameras), joined to 003's PtzControllerBase, part ptz25 (session 15), against a stand-in
    // camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Ptz25Tests
    {
        // A stand-in camera: notes "METHOD path" (path unescaped) of each request, one request a connection, and answers
        // with the text the responder gives for the path.
        private static TcpListener Camera(List<string> requests, Func<string, string> answer = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            if (parts.Length < 2) continue;
                            string path = Uri.UnescapeDataString(parts[1]);
                            lock (requests) requests.Add(parts[0] + " " + path);
                            string text = answer == null ? "OK" : answer(path);
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + text.Length +
                                "\r\nConnection: close\r\n\r\n" + text);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Address(TcpListener camera)
        {
            return "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
        }

        // The driver as MacroscopPlugin36 makes it: new LegacyPtzDriver(conParam.Address, conParam.Login, conParam.Password).
        private static PtzControllerBase Driver(TcpListener camera)
        {
            return (PtzControllerBase)Activator.CreateInstance(
                typeof(PtzControllerBase).Assembly.GetType("MideDor.LegacyPtzDriver", true), Address(camera), "admin", "admin");
        }

        // The request loop a continuous move or zoom started.
        private static WorkerThread Loop(PtzControllerBase ptz)
        {
            return (WorkerThread)typeof(PtzControllerBase).Assembly.GetType("MideDor.CgiPtzDriver", true)
                .GetField("_requestLoop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ptz);
        }

        private static string SysInfo(string ptzEnabled)
        {
            return "CameraName=Gate cam\r\nPTZEnabled=" + ptzEnabled + "\r\nPresetName1-1=Door\r\nPresetName2-1=Yard\r\n" +
                "PresetName1-2=Roof\r\n";
        }

        // Initialisation reads sysinfo.cgi: the presets are the names of the first group only, then auto focus is sent;
        // a preset index goes to recall.cgi by its name.
        [Fact]
        public void LegacyPtzDriverKeepsTheFirstPresetGroupAndRecallsByName()
        {
            var requests = new List<string>();
            var camera = Camera(requests, path => path.StartsWith("/cgi-bin/sysinfo.cgi") ? SysInfo("31") : "OK");
            try
            {
                var ptz = Driver(camera);
                ptz.Reinitialization();
                Assert.Equal(new[] { "Door", "Yard" }, ptz.GetPresetsNames());
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                ptz.SetPresetPosition(1);
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/sysinfo.cgi", "GET /cgi-bin/camctrl.cgi?focus=auto", "GET /cgi-bin/recall.cgi?recall=Yard"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A camera whose PTZEnabled lacks the pan bit (4) is refused: initialisation throws and sets no presets.
        [Fact]
        public void LegacyPtzDriverRefusesACameraWithoutPan()
        {
            var requests = new List<string>();
            var camera = Camera(requests, path => SysInfo("25"));
            try
            {
                var ptz = Driver(camera);
                var error = Assert.Throws<Exception>(() => ptz.Reinitialization());
                Assert.Contains("поворота", error.Message);
                Assert.Null(ptz.GetPresetsNames());
            }
            finally { camera.Stop(); }
        }

        // A continuous move repeats the pan and the tilt request in turn (speed 100 = 5) until Stop ends the loop.
        [Fact]
        public void LegacyPtzDriverRepeatsAMoveUntilStopped()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            WorkerThread loop = null;
            try
            {
                var ptz = Driver(camera);
                ptz.ContiniousMove(100, -100);
                loop = Loop(ptz);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 4; }, 10000));
                ptz.Stop();
                Assert.True(loop.JoinWithTimeout(10000));
                string[] seen;
                lock (requests) seen = requests.Take(4).ToArray();
                Assert.Equal(new[]
                {
                    "GET /cgi-bin/camctrl.cgi?&speedpan=5&move=right", "GET /cgi-bin/camctrl.cgi?&speedtilt=5&move=down",
                    "GET /cgi-bin/camctrl.cgi?&speedpan=5&move=right", "GET /cgi-bin/camctrl.cgi?&speedtilt=5&move=down"
                }, seen);
            }
            finally
            {
                if (loop != null) loop.Stop();
                camera.Stop();
            }
        }

        // CleanUp (the host's call when the channel closes) ends a running zoom loop: LegacyPtzDriver once stopped a
        // field of its own that nothing set, so the zoom went on.
        [Fact]
        public void LegacyPtzDriverCleanUpEndsTheZoomLoop()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            WorkerThread loop = null;
            try
            {
                var ptz = Driver(camera);
                ptz.ContiniousZoomIn(100);
                loop = Loop(ptz);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 1; }, 10000));
                ptz.CleanUp();
                Assert.True(loop.JoinWithTimeout(10000));
                lock (requests) Assert.Equal("GET /cgi-bin/camctrl.cgi?speedzoom=5&zoom=tele", requests[0]);
            }
            finally
            {
                if (loop != null) loop.Stop();
                camera.Stop();
            }
        }
    }
}
