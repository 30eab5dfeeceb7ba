using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;
using CameraStreaming;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CNB.Basic.Parser;
using Xunit;

namespace Backend.Tests
{
    // HTTP and RTSP authentication as the cameras' drivers speak it: the digest and basic authorizations and the
    // challenge readers (AuthenticationHelper, HttpAuthenticator, DigestChallenge, AuthenticationParser,
    // DigestChallenge8) on a camera's own text, and the drivers' logins of 006_MideDor/src (CameraCgiSession,
    // CameraSession, the web login's SessionAuthenticator), each against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class HttpAuthenticationTests
    {
        [Fact]
        public void DigestAuthorizationMatchesTheRfc2617Example()
        {
            string header = AuthenticationHelper.BuildDigestAuthorizationWithQop("Mufasa", "Circle Of Life",
                "testrealm@host.com", "dcd98b7102dd2f0e8b11d0f600bfb0c093", 1, "0a4f113b", "auth", "GET", "/dir/index.html");

            Assert.Contains("response=\"6629fae49393a05397450978507c4ef1\"", header);
            Assert.Contains("nc=00000001", header);
        }

        [Fact]
        public void HttpAuthenticatorAnswersTheSchemeTheCameraAsksFor()
        {
            var authenticator = new HttpAuthenticator(new NetworkCredential("Aladdin", "open sesame"), "/dir/index.html");

            var basic = (BasicAuthenticationDataProvider)authenticator.CreateAuthenticator("Basic realm=\"cam\"");
            Assert.Equal("Basic QWxhZGRpbjpvcGVuIHNlc2FtZQ==", basic.GetAuthorizationHeader(null));

            var digest = (DigestAuthenticator)authenticator.CreateAuthenticator(
                "Digest realm=\"testrealm@host.com\", qop=\"auth\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\"");
            Assert.Equal("testrealm@host.com", digest.Realm);
            Assert.Equal("dcd98b7102dd2f0e8b11d0f600bfb0c093", digest.Nonce);
            string first = digest.Authenticate("GET");
            Assert.StartsWith("Digest username=\"Aladdin\"", first);
            Assert.Contains("nc=00000001", first);
            Assert.Contains("nc=00000002", digest.Authenticate("GET"));

            // Only qop "auth" is spoken; a challenge without realm is refused.
            Assert.Throws<UnsupportedException>(() =>
                authenticator.CreateAuthenticator("Digest realm=\"r\", nonce=\"n\", qop=\"auth-int\""));
            Assert.Throws<ParsingException>(() => authenticator.CreateAuthenticator("Digest nonce=\"n\""));
        }

        [Fact]
        public void HttpAuthenticatorAnswersAQopListThatOffersAuthWithAuth()
        {
            var authenticator = new HttpAuthenticator(new NetworkCredential("Aladdin", "open sesame"), "/dir/index.html");

            var digest = (DigestAuthenticator)authenticator.CreateAuthenticator(
                "Digest realm=\"testrealm@host.com\", qop=\"auth,auth-int\", nonce=\"dcd98b7102dd2f0e8b11d0f600bfb0c093\"");

            Assert.Equal("auth", digest.Qop);
        }

        [Fact]
        public void DigestChallengeReadsTheRtspCamerasWwwAuthenticateValue()
        {
#pragma warning disable 618
            var challenge = new DigestChallenge(
                "Digest realm=\"IP Camera\", nonce=\"4e8d\", qop=\"auth,auth-int\", opaque=\"5ccc\"", "admin");
#pragma warning restore 618

            Assert.Equal("IP Camera", challenge.Realm);
            Assert.Equal("4e8d", challenge.Nonce);
            Assert.Equal("auth", challenge.Qop);
            Assert.Equal("5ccc", challenge.Opaque);
        }

        private static string Md5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void AuthenticationParserAnswersTheChallengeWithDigestBeforeBasicAndRefusesAuthInt()
        {
            var parser = new AuthenticationParser(new NetworkCredential("admin", "secret"), "/cgi-bin/x");

            var digest = Assert.IsType<DigestAuthenticator2>(parser.GetAuthenticationProvider("Digest realm=\"cam\", nonce=\"abc123\", qop=\"auth\", Basic realm=\"cam\""));
            string header = digest.Process("GET");
            string expected = Md5(Md5("admin:cam:secret") + ":abc123:00000001:" + digest.ClientNonce + ":auth:" + Md5("GET:/cgi-bin/x"));
            Assert.StartsWith("Digest username=\"admin\", realm=\"cam\", nonce=\"abc123\", uri=\"/cgi-bin/x\"", header);
            Assert.Contains("response=\"" + expected + "\"", header);
            Assert.Contains("nc=00000001", header);

            Assert.Equal("Basic YWRtaW46c2VjcmV0", parser.GetAuthenticationProvider("Basic realm=\"cam\"").Process("GET"));
            Assert.Throws<Basic.Exceptions.UnsupportedException>(() => parser.GetAuthenticationProvider("Digest realm=\"cam\", nonce=\"abc123\", qop=\"auth-int\""));
        }

        [Fact]
        public void AuthenticationParserAnswersARealmWithSpacesAndAQopListThatOffersAuth()
        {
            var parser = new AuthenticationParser(new NetworkCredential("admin", "secret"), "/cgi-bin/x");

            var digest = Assert.IsType<DigestAuthenticator2>(parser.GetAuthenticationProvider("Digest realm=\"IP Camera\", nonce=\"4e8d\", qop=\"auth,auth-int\""));
            string header = digest.Process("GET");
            string expected = Md5(Md5("admin:IP Camera:secret") + ":4e8d:00000001:" + digest.ClientNonce + ":auth:" + Md5("GET:/cgi-bin/x"));
            Assert.StartsWith("Digest username=\"admin\", realm=\"IP Camera\", nonce=\"4e8d\"", header);
            Assert.Contains("response=\"" + expected + "\"", header);
        }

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

        internal static string Header(string request, string name)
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
                    // The resent request carries only the new session cookie.
                    Assert.StartsWith("GET /cgi-bin/param.cgi?Mode=List&Group=Event HTTP/1.1", camera.Requests[2]);
                    Assert.Equal("ISPN=5F3A77", Header(camera.Requests[2], "Cookie"));
                    Assert.StartsWith("GET /cgi-bin/param.cgi?Mode=Logout HTTP/1.1", camera.Requests[3]);
                    Assert.Equal("ISPN=5F3A77", Header(camera.Requests[3], "Cookie"));
                }
            }
        }

        // The camera's web server on loopback as HttpCamera, but a reply the responder gives whole (status line first)
        // goes out as it is.
        internal sealed class RawReplyHttpCamera : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread _thread;
            public readonly List<string> Requests = new List<string>();

            public RawReplyHttpCamera(Func<string, string> responder)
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

        [Fact]
        public void CameraSessionLogsInSavesTheCgiSessionUnderTheUserIdAndLogsOut()
        {
            using (var camera = new RawReplyHttpCamera(line =>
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
        public void CameraSessionSendsNoKeepAliveWhenTheCameraRefusesToSaveTheCgiSession()
        {
            using (var camera = new RawReplyHttpCamera(line =>
                line.StartsWith("POST /api/login ") ? "{\"error\":false,\"id\":\"9f2c41\"}"
                : line.StartsWith("GET /Nexus.cgi?action=SERVERWhoAmI") ? "{\"name\":\"admin\", \"id\" : 17}"
                : line.StartsWith("POST /api/login/session/save ") ? "{\"error\":true}"
                : "{\"error\":false}"))
            {
                Type type = typeof(CameraCgiSession).Assembly.GetType("CameraSession", true);
                object session = Activator.CreateInstance(type, camera.Connection());

                Assert.False((bool)type.GetMethod("Login").Invoke(session, null));
                // The keep-alive would first go out 4 s after the login.
                Thread.Sleep(5500);
                lock (camera.Requests)
                    Assert.DoesNotContain(camera.Requests, r => r.Contains("SERVERLastNMEAGet"));
            }
        }

        internal static ConnectionParameters Camera(string address)
        {
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The camera's web interface on loopback: answers each request by its path with the given extra header lines
        // and body ("ok" when none is given; 404 for other paths); every request is kept as "METHOD path|Cookie header|body".
        internal static TcpListener HeaderPagesCamera(Dictionary<string, string> headersByPath, List<string> requests,
            Dictionary<string, string> bodiesByPath = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            client.ReceiveTimeout = 10000;
                            var head = new List<byte>();
                            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Add((byte)b);
                            }
                            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
                            var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                .Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                            var body = new byte[length];
                            for (int read = 0; read < length;)
                            {
                                int n = stream.Read(body, read, length - read);
                                if (n <= 0)
                                    break;
                                read += n;
                            }
                            var cookie = lines.Where(l => l.StartsWith("Cookie:", StringComparison.OrdinalIgnoreCase))
                                .Select(l => l.Substring(7).Trim()).FirstOrDefault();
                            var parts = lines[0].Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1] + "|" + cookie + "|" + Encoding.ASCII.GetString(body));
                            string extra;
                            var status = headersByPath.TryGetValue(parts[1], out extra) ? "200 OK" : "404 Not Found";
                            string page = null;
                            if (bodiesByPath == null || !bodiesByPath.TryGetValue(parts[1], out page))
                                page = "ok";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + (extra ?? string.Empty) +
                                "Content-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void SessionAuthenticatorTakesThePhpSessionOfTheFirstAnswerAndPostsTheLoginUnderIt()
        {
            var pages = new Dictionary<string, string>
            {
                { "/", "Set-Cookie: PHPSESSID=5f2c9a; path=/\r\n" },
                { "/content/login.php", string.Empty },
            };
            var requests = new List<string>();
            var camera = HeaderPagesCamera(pages, requests);
            try
            {
                var type = typeof(RequestSettings).Assembly.GetType("SessionAuthenticator", true);
                var authenticator = Activator.CreateInstance(type, Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port));
                var arguments = new object[] { null };

                Assert.True((bool)type.GetMethod("TryLogin").Invoke(authenticator, arguments));

                Assert.Equal("5f2c9a", arguments[0]);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "POST /||",
                        "POST /content/login.php|PHPSESSID=5f2c9a|username=admin&password=secret",
                    }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void SessionAuthenticatorPostsAPasswordWithAnAmpersandAndAnEqualsSignFormEncoded()
        {
            var pages = new Dictionary<string, string>
            {
                { "/", "Set-Cookie: PHPSESSID=5f2c9a; path=/\r\n" },
                { "/content/login.php", string.Empty },
            };
            var requests = new List<string>();
            var camera = HeaderPagesCamera(pages, requests);
            try
            {
                var type = typeof(RequestSettings).Assembly.GetType("SessionAuthenticator", true);
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "p&ss=1", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var authenticator = Activator.CreateInstance(type, conParams);
                var arguments = new object[] { null };

                Assert.True((bool)type.GetMethod("TryLogin").Invoke(authenticator, arguments));

                lock (requests)
                    Assert.Equal("POST /content/login.php|PHPSESSID=5f2c9a|username=admin&password=p%26ss%3D1", requests.Last());
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void SessionAuthenticatorFailsWithoutPostingTheLoginWhenTheFirstAnswerGivesNoSession()
        {
            var pages = new Dictionary<string, string> { { "/", "Set-Cookie: lang=en; path=/\r\n" } };
            var requests = new List<string>();
            var camera = HeaderPagesCamera(pages, requests);
            try
            {
                var type = typeof(RequestSettings).Assembly.GetType("SessionAuthenticator", true);
                var authenticator = Activator.CreateInstance(type, Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port));
                var arguments = new object[] { null };

                Assert.False((bool)type.GetMethod("TryLogin").Invoke(authenticator, arguments));

                Assert.Equal(string.Empty, arguments[0]);
                lock (requests)
                    Assert.Equal(new[] { "POST /||" }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

    
        [Fact]
        public void RtspDigestChallengeOfACameraReplyGivesRealmNonceAndFirstQop()
        {
            string reply = "RTSP/1.0 401 Unauthorized\r\nCSeq: 2\r\n" +
                "WWW-Authenticate: Digest realm=\"IP Camera(12345)\", nonce=\"5f1e2d3c\", qop=\"auth,auth-int\"\r\n\r\n";
            var challenge = new MideDor.DevCon.IPc.Basic.RTP.DigestChallenge8(reply, "rtsp://127.0.0.1/stream1");
            Assert.Equal("IP Camera(12345)", challenge.Realm);
            Assert.Equal("5f1e2d3c", challenge.Nonce);
            Assert.Equal("auth", challenge.Qop);
            Assert.Null(new MideDor.DevCon.IPc.Basic.RTP.DigestChallenge8("WWW-Authenticate: Digest realm=\"a\", nonce=\"b\"", "x").Qop);
            // A quoted qop followed by another field ends at its closing quote.
            Assert.Equal("auth", new MideDor.DevCon.IPc.Basic.RTP.DigestChallenge8("WWW-Authenticate: Digest realm=\"a\", qop=\"auth\", nonce=\"b\"", "x").Qop);
        }
    }
}
