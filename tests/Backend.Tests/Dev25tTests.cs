using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev25t (session 16): the Axis PTZ camera's optics (006's MideDor/OpticsSetup:
    // zoom and focus through /axis-cgi/opticssetup.cgi) on its device command interface IStringStorage, answered with
    // the camera's own poll reply, and the camera's command sender (MideDor/AxisCameraCommands) against a stand-in
    // Axis camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // BasicPlugin.Initialize points the log facade at the host's log manager
    public class Dev25tTests
    {
        // The camera's web server on loopback: one request a connection, each request's head kept and answered with
        // the text the responder gives for its first line, with a session cookie.
        private sealed class HttpCamera : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread _thread;
            public readonly List<string> Requests = new List<string>();

            public HttpCamera(Func<string, string> responder)
            {
                _listener.Start();
                _thread = new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (var client = _listener.AcceptTcpClient())
                            using (var stream = client.GetStream())
                            {
                                var head = new List<byte>();
                                while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                                {
                                    int b = stream.ReadByte();
                                    if (b < 0)
                                        break;
                                    head.Add((byte)b);
                                }
                                string request = Encoding.ASCII.GetString(head.ToArray());
                                string body = responder(request.Split('\r')[0]);
                                var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nSet-Cookie: session=7A1F; path=/\r\n" +
                                    "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                                stream.Write(bytes, 0, bytes.Length);
                                lock (Requests)
                                {
                                    Requests.Add(request);
                                    Monitor.PulseAll(Requests);
                                }
                            }
                        }
                    }
                    catch (Exception) { } // the test stopped the listener
                }) { IsBackground = true };
                _thread.Start();
            }

            public ConnectionParameters Connection()
            {
                return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "root", "pass", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
            }

            public void WaitForRequests(int count)
            {
                var deadline = DateTime.UtcNow.AddSeconds(20);
                lock (Requests)
                    while (Requests.Count < count && DateTime.UtcNow < deadline)
                        Monitor.Wait(Requests, TimeSpan.FromMilliseconds(200));
            }

            public void Dispose()
            {
                _listener.Stop();
                Assert.True(_thread.Join(10000));
            }
        }

        private static string Header(string request, string name)
        {
            return request.Split(new[] { "\r\n" }, StringSplitOptions.None)
                .FirstOrDefault(l => l.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase))?.Substring(name.Length + 2);
        }

        [Fact]
        public void AxisCameraCommandsPollTheCamerasOpticsAndSendTheZoomStepWithItsSessionCookie()
        {
            // AxisCameraCommands' fire-and-forget commands read their answers into buffers of the host's memory manager.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev25t-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            using (var camera = new HttpCamera(line => line.Contains("&monitor=poll") ? "zoomPosition=\"0.50\" focusPosition=\"0.20\"" : ""))
            {
                var optics = MideDor.OpticsSetup.Create("1", new MideDor.AxisCameraCommands(camera.Connection()));
                optics.ZoomBy(50);
                camera.WaitForRequests(2);

                Assert.True(optics.SupportsZoom);
                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.StartsWith("GET /axis-cgi/opticssetup.cgi?source=1&monitor=poll HTTP/1.1", camera.Requests[0]);
                    Assert.StartsWith("GET /axis-cgi/opticssetup.cgi?source=1&azoom=0.75 HTTP/1.1", camera.Requests[1]);
                    // The commands share one cookie container; they go out without the channel's credentials.
                    Assert.Equal("session=7A1F", Header(camera.Requests[1], "Cookie"));
                    Assert.Null(Header(camera.Requests[1], "Authorization"));
                }
            }
        }
        // The camera's side of IStringStorage: the poll answered with its optics positions, every command kept in order.
        private sealed class AxisCamera : IStringStorage
        {
            public readonly List<string> Commands = new List<string>();
            public string PollReply;

            public string ReadValueOrDefault(string key, string defaultValue) { throw new NotSupportedException(); }

            public string ReadValue(string key)
            {
                Commands.Add("GET " + key);
                return key.EndsWith("&monitor=poll", StringComparison.Ordinal) ? PollReply : null;
            }

            public void WriteValue(string key, string value) { throw new NotSupportedException(); }

            public void Remove(string key) { Commands.Add("GET " + key); }

            public string PostAndRead(string url, string data) { throw new NotSupportedException(); }

            public void PostAsync(string url, string data) { throw new NotSupportedException(); }
        }

        [Fact]
        public void OpticsSetupPollsTheCameraAndStepsZoomAndFocusFromItsPositions()
        {
            var camera = new AxisCamera { PollReply = "zoomPosition=\"0.50\" focusPosition=\"0.50\"" };

            var optics = MideDor.OpticsSetup.Create("1", camera);

            Assert.True(optics.SupportsZoom);
            Assert.True(optics.SupportsFocus);
            optics.ZoomBy(50);   // [-100..100] onto [-0.5..0.5]: +0.25
            optics.ZoomBy(100);  // +0.5 from 0.75, held at the top of [0..1]
            optics.FocusBy(-100);

            const string cgi = "GET /axis-cgi/opticssetup.cgi?source=1";
            Assert.Equal(new[]
            {
                cgi + "&monitor=poll",
                cgi + "&azoom=0.75",
                cgi + "&azoom=1",
                cgi + "&afocus=0",
            }, camera.Commands);
        }

        [Fact]
        public void OpticsSetupSendsNoFocusCommandToACameraWithoutFocusPosition()
        {
            // A fixed-focus camera reports only its zoom: focus steps and autofocus send nothing.
            var camera = new AxisCamera { PollReply = "zoomPosition=\"0.25\"" };

            var optics = MideDor.OpticsSetup.Create("2", camera);
            optics.FocusBy(10);
            optics.AutoFocus();

            Assert.True(optics.SupportsZoom);
            Assert.False(optics.SupportsFocus);
            Assert.Equal(new[] { "GET /axis-cgi/opticssetup.cgi?source=2&monitor=poll" }, camera.Commands);
        }
    }
}
