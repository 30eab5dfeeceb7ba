using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2 (issue 29), part devAF2 (session 15): the drivers and parsers of 006_MideDor/src ([0-9A-F]*) that came
    // in, each against a stand-in camera on 127.0.0.1 or a camera's own text.
    public class DevAF2Tests
    {
        // The camera's web server on loopback: each request's head is kept and answered with the text the responder
        // gives for its first line, one request a connection.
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
                                lock (Requests) Requests.Add(request);
                                string body = responder(request.Split('\r')[0]);
                                var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length +
                                    "\r\nConnection: close\r\n\r\n" + body);
                                stream.Write(bytes, 0, bytes.Length);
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
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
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
        public void CameraCgiSessionLogsInWhenTheCameraRefusesAndResendsWithTheSessionCookie()
        {
            bool loggedIn = false;
            using (var camera = new HttpCamera(line =>
            {
                if (line.Contains("Mode=Login"))
                {
                    loggedIn = true;
                    return "Result=0<br>Cookie=5F3A77<br>";
                }
                return loggedIn ? "Event.Motion.Enable=1" : "Result=-1";
            }))
            {
                string xml;
                using (var session = new CameraCgiSession(camera.Connection()))
                    xml = session.GetEventsConfigXml();

                Assert.Equal("Event.Motion.Enable=1", xml);
                lock (camera.Requests)
                {
                    Assert.Equal(4, camera.Requests.Count);
                    Assert.StartsWith("GET /cgi-bin/param.cgi?Mode=List&Group=Event HTTP/1.1", camera.Requests[0]);
                    Assert.Equal("ISPN=", Header(camera.Requests[0], "Cookie"));
                    // The login carries the pre-login key: login, colon, password and the Unix time in milliseconds.
                    Assert.StartsWith("GET /cgi-bin/param.cgi?Mode=Login&ID=admin&PWD=secret HTTP/1.1", camera.Requests[1]);
                    Assert.Matches("^ISPN=admin:secret[0-9]{13}$", Header(camera.Requests[1], "Cookie"));
                    // The resent request carries the old and the new session cookie.
                    Assert.StartsWith("GET /cgi-bin/param.cgi?Mode=List&Group=Event HTTP/1.1", camera.Requests[2]);
                    Assert.Equal("ISPN=; ISPN=5F3A77", Header(camera.Requests[2], "Cookie"));
                    Assert.StartsWith("GET /cgi-bin/param.cgi?Mode=Logout HTTP/1.1", camera.Requests[3]);
                    Assert.Equal("ISPN=5F3A77", Header(camera.Requests[3], "Cookie"));
                }
            }
        }

        [Fact]
        public void CameraConfigTakesTheAdditionalStreamsPathFromTheSecondAccessName()
        {
            using (var camera = new HttpCamera(line =>
                "root.Network.RTSP.Stream1.Accessname=live.sdp\r\nroot.Network.RTSP.Stream2.Accessname=live2.sdp\r\n"))
            {
                var config = new CameraConfig(camera.Connection());

                Assert.Equal("/live2.sdp", config.GetMediaPath(StreamTypes.Add, VideoStreamFormats.H264));
                Assert.Equal("/live.sdp", config.GetMediaPath(StreamTypes.Major, VideoStreamFormats.H264));
                lock (camera.Requests)
                    Assert.All(camera.Requests, r => Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP HTTP/1.1", r));
            }
        }

        [Fact]
        public void CounterEventParserListsEveryCounterSeenWithItsLatestValue()
        {
            // A camera's metadata stream as the metadata handler hands it on (the tt:/wsnt: prefixes taken off).
            Func<string, XElement> metadata = messages => XElement.Parse(
                ("<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\"><tt:Event>" + messages + "</tt:Event></tt:MetadataStream>")
                .Replace("tt:", string.Empty).Replace("wsnt:", string.Empty));
            Func<string, string, string> message = (topic, value) =>
                "<wsnt:NotificationMessage><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">" + topic +
                "</wsnt:Topic><wsnt:Message><tt:Message UtcTime=\"2026-12-16T06:00:00Z\"><tt:Source><tt:SimpleItem Name=\"Rule\" Value=\"R1\"/>" +
                "</tt:Source><tt:Data><tt:SimpleItem Name=\"Count\" Value=\"" + value + "\"/></tt:Data></tt:Message></wsnt:Message></wsnt:NotificationMessage>";
            var parser = new CounterEventParser();

            var first = parser.CreateCounterEvent(metadata(message("tns1:RuleEngine/Counter/LineIn", "3") +
                message("tns1:RuleEngine/Counter/LineOut", "5") + message("tns1:VideoSource/MotionAlarm", "1")));
            var second = parser.CreateCounterEvent(metadata(message("tns1:RuleEngine/Counter/LineIn", "4")));

            Assert.Equal(new[] { "LineIn: 3", "LineOut: 5" }, first.DisplayingStings);
            Assert.Equal(new[] { "LineIn: 4", "LineOut: 5" }, second.DisplayingStings);
        }
    }
}
