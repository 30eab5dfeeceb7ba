using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2 (issue 29), part devAF3 (session 15): the drivers of 006_MideDor/src ([0-9A-F]*) that came in, each
    // against a stand-in camera on 127.0.0.1.
    public class DevAF3Tests
    {
        // The camera's web server on loopback: each request's head is kept and answered with the text the responder
        // gives for its first line, one request a connection.
        internal sealed class HttpCamera : IDisposable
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
                                // A reply given whole (status line first) goes out as it is.
                                var bytes = Encoding.ASCII.GetBytes(body.StartsWith("HTTP/1.1 ") ? body : "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length +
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
        public void CameraSessionLogsInSavesTheCgiSessionUnderTheUserIdAndLogsOut()
        {
            using (var camera = new HttpCamera(line =>
                line.StartsWith("POST /api/login ") ? "{\"error\":false,\"id\":\"9f2c41\"}"
                : line.StartsWith("GET /Nexus.cgi?action=SERVERWhoAmI") ? "{\"name\":\"admin\", \"id\" : 17}"
                : "{\"error\":false}"))
            {
                // CameraSession is internal to the library: reached through its type.
                Type type = typeof(CameraCgiSession).Assembly.GetType("CameraSession", true);
                object session = Activator.CreateInstance(type, camera.Connection());

                Assert.True((bool)type.GetMethod("Login").Invoke(session, null));
                type.GetMethod("Logout").Invoke(session, null);

                Assert.Equal("9f2c41", type.GetProperty("SessionId").GetValue(session));
                Assert.Equal(17, type.GetProperty("UserId").GetValue(session));
                lock (camera.Requests)
                {
                    Assert.StartsWith("POST /api/login HTTP/1.1", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\nusername=admin&password=secret&hosttype=falcon", camera.Requests[0]);
                    // The user id is asked under the session cookie, with the same cache-breaking time stamp twice.
                    Assert.Matches("^GET /Nexus.cgi\\?action=SERVERWhoAmI&nocache=([0-9]+)&_=\\1 HTTP/1.1", camera.Requests[1]);
                    Assert.Equal("PHPSESSID=9f2c41", Header(camera.Requests[1], "Cookie"));
                    Assert.StartsWith("POST /api/login/session/save HTTP/1.1", camera.Requests[2]);
                    Assert.EndsWith("\r\n\r\nses%5Bcgisession%5D=17", camera.Requests[2]);
                    Assert.Equal("PHPSESSID=9f2c41", Header(camera.Requests[2], "Cookie"));
                    Assert.StartsWith("GET /logout HTTP/1.1", camera.Requests.Last());
                }
            }
        }

        [Fact]
        public void ArchiveSearcherPagesThroughTheSearchUnderOneSearchIdUntilTheCameraSaysOk()
        {
            int searches = 0;
            using (var camera = new HttpCamera(line =>
            {
                if (line.StartsWith("GET /PSIA/System/deviceInfo "))
                    return "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>";
                if (++searches == 1)
                    return "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>MORE</responseStatusStrg><matchList>" +
                           Item("2026-12-01T10:00:00Z", "2026-12-01T10:30:00Z") + Item("2026-12-01T11:00:00Z", "2026-12-01T11:30:00Z") +
                           "</matchList></CMSearchResult>";
                return "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList>" +
                       Item("2026-12-01T12:00:00Z", "2026-12-01T12:15:00Z") + "</matchList></CMSearchResult>";
            }))
            {
                var fragments = new ArchiveSearcher(camera.Connection(), "101")
                    .GetArchiveFragments(new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));

                // Firmware 5.5 gives its times in UTC.
                Assert.Equal(new[] { 10, 11, 12 }, fragments.Select(f => f.StartTime.Hour));
                Assert.Equal(new DateTime(2026, 12, 1, 12, 15, 0, DateTimeKind.Utc), fragments[2].EndTime);
                lock (camera.Requests)
                {
                    var posts = camera.Requests.Where(r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1")).ToList();
                    Assert.Equal(2, posts.Count);
                    Assert.Contains("<trackID>101</trackID>", posts[0]);
                    Assert.Contains("<searchResultPosition>0</searchResultPosition>", posts[0]);
                    // The second page starts after the two fragments received, under the same search id.
                    Assert.Contains("<searchResultPosition>2</searchResultPosition>", posts[1]);
                    Assert.Equal(SearchId(posts[0]), SearchId(posts[1]));
                }
            }
        }

        [Fact]
        public void DeviceHttpClientAnswersTheDigestChallengeAndSearchesTheRecordsUnderIt()
        {
            bool challenged = false;
            using (var camera = new HttpCamera(line =>
            {
                if (!challenged)
                {
                    challenged = true;
                    return "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"LAPI\", nonce=\"6b1f0c\", qop=\"auth\"\r\n" +
                           "Content-Length: 0\r\nConnection: close\r\n\r\n";
                }
                return line.StartsWith("POST ") ? "{\"Response\":{\"ResponseCode\":0}}" : "";
            }))
            {
                var client = new DeviceHttpClient(camera.Connection());

                Assert.Equal("6b1f0c", client.GetLoginNonce());
                string found = client.SearchRecords("/cgi-bin/main-cgi", new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc),
                    new DateTime(2026, 12, 1, 1, 0, 0, DateTimeKind.Utc), "5", "3");

                Assert.Equal("{\"Response\":{\"ResponseCode\":0}}", found);
                lock (camera.Requests)
                {
                    Assert.Equal(3, camera.Requests.Count);
                    Assert.StartsWith("PUT /LAPI/V1.0/System/Security/Login HTTP/1.1", camera.Requests[0]);
                    Assert.Null(Header(camera.Requests[0], "Authorization"));
                    // The challenge is answered on the repeated request and on those after it.
                    Assert.StartsWith("PUT /LAPI/V1.0/System/Security/Login HTTP/1.1", camera.Requests[1]);
                    Assert.StartsWith("Digest ", Header(camera.Requests[1], "Authorization"));
                    Assert.Contains("nonce=\"6b1f0c\"", Header(camera.Requests[1], "Authorization"));
                    Assert.StartsWith("POST /cgi-bin/main-cgi HTTP/1.1", camera.Requests[2]);
                    Assert.Contains("nonce=\"6b1f0c\"", Header(camera.Requests[2], "Authorization"));
                    // Channel 1's package header, the task number, the range in Unix seconds, the user and the login handle.
                    Assert.EndsWith("json={\"cmd\":78,\"astResourceCode\":[\"1100010001000001\"],\"focusCamCode\":\"1100010001000001\"," +
                        "\"u32RecordType\":0,\"u32StoretypeCount\":0,\"u32Task_No\":3,\"u32Begin\":1796083200,\"u32End\":1796086800," +
                        "\"u32StorStream\":0,\"szUserName\":\"admin\",\"u32UserLoginHandle\":5}", camera.Requests[2]);
                }
            }
        }

        private static string Item(string start, string end)
        {
            return "<searchMatchItem><timeSpan><startTime>" + start + "</startTime><endTime>" + end + "</endTime></timeSpan></searchMatchItem>";
        }

        private static string SearchId(string request)
        {
            int at = request.IndexOf("<searchID>", StringComparison.Ordinal);
            return request.Substring(at, request.IndexOf("</searchID>", StringComparison.Ordinal) - at);
        }
    }
}
