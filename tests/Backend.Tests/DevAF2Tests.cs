using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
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
                                // The request's body, when it has one, is read whole and kept after the head.
                                string length = Header(request, "Content-Length");
                                if (length != null)
                                {
                                    var content = new byte[int.Parse(length)];
                                    for (int read = 0, n; read < content.Length; read += n)
                                        if ((n = stream.Read(content, read, content.Length - read)) <= 0)
                                            break;
                                    request += Encoding.UTF8.GetString(content);
                                }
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

                Assert.Equal("/live2.sdp", config.GetMediaPath(StreamTypes.Extra, VideoStreamFormats.H264));
                Assert.Equal("/live.sdp", config.GetMediaPath(StreamTypes.Main, VideoStreamFormats.H264));
                lock (camera.Requests)
                    Assert.All(camera.Requests, r => Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP HTTP/1.1", r));
            }
        }

        [Fact]
        public void BersanDeviceClientLogsInTwoStepsAndReadsTheRtspPortFromTheMulticall()
        {
            using (var camera = new HttpCamera(line =>
            {
                if (line.StartsWith("POST /RPC2_Login "))
                    return "{\"error\":{\"code\":268632079},\"params\":{\"encryption\":\"Default\",\"random\":\"4C1D37\",\"realm\":\"Login to 4K00A\"},\"session\":\"77aa-1\"}";
                return "{\"id\":29,\"params\":{\"table\":{\"Enable\" : true, \"Port\" : 8554, \"RTP\" : {\"EndPort\" : 40000}}},\"result\":true}";
            }))
            {
                var client = new BersanDeviceClient(camera.Connection());

                Assert.Equal(8554, client.GetRtspPort());
                lock (camera.Requests)
                {
                    Assert.Equal(4, camera.Requests.Count);
                    Assert.EndsWith("\"params\":{\"userName\":\"admin\",\"password\":\"\",\"clientType\":\"Web3.0\"},\"id\":10000}", camera.Requests[0]);
                    Assert.Null(Header(camera.Requests[0], "Cookie"));
                    // The second step sends the hash of the challenge under its session: MD5(login:random:MD5(login:realm:password)),
                    // then the password.
                    string hash = Md5("admin:4C1D37:" + Md5("admin:Login to 4K00A:secret")) + "secret";
                    Assert.StartsWith("POST /RPC2_Login HTTP/1.1", camera.Requests[1]);
                    Assert.EndsWith("{\"method\":\"global.login\",\"session\":\"77aa-1\",\"params\":{\"userName\":\"admin\",\"password\":\"" + hash +
                        "\",\"clientType\":\"Web3.0\"},\"id\":10000}", camera.Requests[1]);
                    Assert.StartsWith("POST /RPC2 HTTP/1.1", camera.Requests[2]);
                    Assert.Contains("{\"method\":\"system.multicall\"", camera.Requests[2]);
                    Assert.Equal("DhWebClientSessionID=77aa-1", Header(camera.Requests[2], "Cookie"));
                    Assert.Contains("\"method\" : \"global.logout\"", camera.Requests[3]);
                }
            }
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        [Fact]
        public void CameraVideoConfiguratorSetsTheSecondStreamToTheNearestResolutionAndTheChannelsFrameRate()
        {
            string caps = "<?xml version=\"1.0\"?><DeviceCap xmlns=\"http://www.uniview.com/ver10/schema\"><VinMode>1920*1080*30,1280*720*60</VinMode>" +
                          "<Resolution1>1280*720,704*576,640*360</Resolution1></DeviceCap>";
            string encode = "{ \"StreamNum\": 3, \"VideoEncoderCfg\": [ { \"StreamID\": 0, \"VideoStreamCfg\": { \"IsEnable\": 1, \"Resolution\": " +
                            "{ \"Width\": 1920, \"Height\": 1080 }, \"FrameRate\": 25 } }, { \"StreamID\": 1, \"VideoStreamCfg\": { \"IsEnable\": 1, " +
                            "\"Resolution\": { \"Width\": 1280, \"Height\": 720 }, \"FrameRate\": 25 } } ] }";
            using (var camera = new HttpCamera(line => line.StartsWith("GET /device_cap.xml ") ? caps
                : line.StartsWith("GET ") ? encode : "{ \"Response\": { \"StatusString\": \"Succeed\" } }"))
            {
                var subParams = new SubStreamParameters(StreamTypes.Extra) { VideoResolution = new System.Drawing.Size(720, 480), LiveFrameRate = 12 };

                new CameraVideoConfigurator(camera.Connection(), subParams).ApplyVideoSettings();

                lock (camera.Requests)
                {
                    Assert.Equal(3, camera.Requests.Count);
                    Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/VideoEncode HTTP/1.1", camera.Requests[1]);
                    Assert.StartsWith("POST /LAPI/V1.0/Channel/0/Media/VideoEncode HTTP/1.1", camera.Requests[2]);
                    // The first stream keeps what the camera has; the second takes 704x576, the nearest of its list, at 12 fps.
                    Assert.Contains("\"StreamID\":0,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{\"Width\":1920,\"Height\":1080},\"BitRate\":5120,\"FrameRate\":25,", camera.Requests[2]);
                    Assert.Contains("\"StreamID\":1,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{\"Width\":704,\"Height\":576},\"BitRate\":2048,\"FrameRate\":12,", camera.Requests[2]);
                }
            }
        }

        [Fact]
        public void DuplexAudioSenderWritesTheHostsSoundToTheCameraInHeadedChunksOf800Bytes()
        {
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            DuplexAudioSender sender = null;
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)camera.LocalEndpoint).Port);
                    using (var accepted = camera.AcceptTcpClient())
                    using (var received = accepted.GetStream())
                    {
                        received.ReadTimeout = 10000;
                        sender = new DuplexAudioSender(client.GetStream(), new object());
                        sender.Start();
                        var sound = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();

                        sender.SendAudioFrame(new Gardalor.Frames.Sound.RawG711UFrame(new ByteArrayReference(sound)));

                        // One chunk: the 800 whole bytes behind the header ($, channel 1, 804, 0x0F0F, 800); the rest waits.
                        var chunk = new byte[808];
                        for (int read = 0, n; read < chunk.Length; read += n)
                            Assert.True((n = received.Read(chunk, read, chunk.Length - read)) > 0);
                        Assert.Equal(new byte[] { 0x24, 0x01, 0x03, 0x24, 0x0F, 0x0F, 0x03, 0x20 }, chunk.Take(8));
                        Assert.Equal(sound.Take(800), chunk.Skip(8));
                    }
                }
            }
            finally
            {
                sender?.Stop();
                camera.Stop();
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
