using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Exceptions;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The camera drivers' HTTP clients for CGI commands (CgiWebClient, CgiHttpClient, CameraHttpClient and the web
    // request factory): requests, logins and replies against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class CgiHttpClientTests
    {
        public CgiHttpClientTests()
        {
            // The camera plug-ins' log, as the server's plug-in host sets it.
            LogFacade.LogManager = new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "cgi-http-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
        }

        // A camera's CGI endpoint on loopback: records the last request and answers with the given status and body.
        private sealed class StandInCamera : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public string Url;
            public string Method, Path, ContentType, Body;

            public StandInCamera(int status, string reply, string password = null)
            {
                if (password != null)
                {
                    listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
                }
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (listener.IsListening)
                        {
                            var context = listener.GetContext();
                            Method = context.Request.HttpMethod;
                            Path = context.Request.Url.PathAndQuery;
                            ContentType = context.Request.ContentType;
                            Body = new StreamReader(context.Request.InputStream).ReadToEnd();
                            context.Response.StatusCode = status;
                            if (password != null && ((HttpListenerBasicIdentity)context.User.Identity).Password != password)
                            {
                                context.Response.StatusCode = 401;
                                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"cam\"");
                            }
                            byte[] bytes = Encoding.UTF8.GetBytes(reply);
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // The listener was stopped.
                    }
                }) { IsBackground = true }.Start();
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        [Fact]
        public void CgiCommandGoesToTheCameraWithItsBodyAndTheReplyIsParsed()
        {
            using (var camera = new StandInCamera(200, "Brightness=50\r\nTitle=a=b\r\nno pair\r\n"))
            {
                ICgiCommandExecutor executor = new CgiWebClient();
                var request = WebRequestFactory.CreatePutRequest(new RequestSettings(camera.Url + "/PSIA/System/IO/outputs/1/trigger", false));

                var lines = executor.ExecuteLines(request, new WebRequestData("<outputState>high</outputState>", Encoding.UTF8));

                Assert.Equal("PUT", camera.Method);
                Assert.Equal("/PSIA/System/IO/outputs/1/trigger", camera.Path);
                Assert.Equal("application/x-www-form-urlencoded", camera.ContentType);
                Assert.Equal("<outputState>high</outputState>", camera.Body);
                Assert.Equal(3, lines.Count);

                var values = new CgiWebClient().ParseKeyValues(WebRequestFactory.CreateGetRequest(new RequestSettings(camera.Url + "/cgi-bin/param.cgi?action=list", false)));
                Assert.Equal("GET", camera.Method);
                Assert.Equal("/cgi-bin/param.cgi?action=list", camera.Path);
                Assert.Equal(2, values.Count);
                Assert.Equal("a=b", values["title"]);
            }
        }

        [Fact]
        public void CameraErrorsAreSwallowedOnlyWhenAskedButARefusedLoginAlwaysThrows()
        {
            using (var camera = new StandInCamera(500, "fault"))
            {
                string url = camera.Url + "/cgi-bin/param.cgi";
                Assert.Null(new CgiWebClient(false).DownloadString(WebRequestFactory.CreateGetRequest(new RequestSettings(url, false))));
                Assert.Throws<CgiCommandExecutorException>(() => new CgiWebClient().DownloadString(WebRequestFactory.CreateGetRequest(new RequestSettings(url, false))));
            }
            using (var camera = new StandInCamera(401, "denied"))
            {
                var error = Assert.Throws<CgiCommandExecutorException>(() => new CgiWebClient(false).DownloadString(WebRequestFactory.CreateGetRequest(new RequestSettings(camera.Url + "/cgi-bin/param.cgi", false))));
                Assert.IsType<UnauthorizedException>(error.InnerException);
            }
        }

        [Fact]
        public void StreamIsOpenedAfterTheCamerasLoginChallenge()
        {
            using (var camera = new StandInCamera(200, "--frame", "secret"))
            {
                int port = new Uri(camera.Url).Port;
                var client = new HttpStreamClient("127.0.0.1", port, "/video.mjpg", new NetworkCredential("admin", "secret"), false);
                client.Open();

                Assert.Equal("--frame", new StreamReader(client.ResponseStream).ReadToEnd());
                Assert.Equal("/video.mjpg", camera.Path);
                client.Close();

                var refused = new HttpStreamClient("127.0.0.1", port, "/video.mjpg", new NetworkCredential("admin", "wrong"), false);
                Assert.Throws<UnauthorizedException>(() => refused.Open());
            }
        }

        [Fact]
        public void StreamRequestedByPutCarriesTheMessage()
        {
            using (var camera = new StandInCamera(200, "--frame"))
            {
                var settings = new HttpRequestSettings { Method = Basic.Protocols.Http.HttpRequestType.Put, Message = "<Stream id=\"1\"/>" };
                var client = new HttpStreamClient("127.0.0.1", new Uri(camera.Url).Port, "/ISAPI/Streaming/channels/101", new NetworkCredential("admin", "secret"), false, settings);
                client.Open();

                Assert.Equal("--frame", new StreamReader(client.ResponseStream).ReadToEnd());
                Assert.Equal("PUT", camera.Method);
                Assert.Equal("/ISAPI/Streaming/channels/101", camera.Path);
                Assert.Equal("<Stream id=\"1\"/>", camera.Body);
                client.Close();
            }
        }

        // A device's CGI page on loopback: answers with the given body once the Basic login matches.
        private static HttpListener Device(string password, string body, out string url)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/cgi-bin/param.cgi";
            var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var identity = (HttpListenerBasicIdentity)context.User.Identity;
                        if (identity.Name == "admin" && identity.Password == password)
                        {
                            byte[] bytes = Encoding.ASCII.GetBytes(body);
                            context.Response.ContentType = "text/plain";
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 401;
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"cam\"");
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void CgiKeyValuesAreReadAfterTheDevicesBasicChallenge()
        {
            string url;
            using (Device("secret", "Brightness=50\r\nTitle=a=b\r\nno pair here\r\n", out url))
            {
                var values = CgiHttpClient.GetKeyValues(new NetworkCredential("admin", "secret"), url);

                Assert.Equal(2, values.Count);
                Assert.Equal("50", values["Brightness"]);
                // The split is on the first '='.
                Assert.Equal("a=b", values["Title"]);
            }
        }

        [Fact]
        public void CgiRequestWithAWrongPasswordThrowsUnauthorized()
        {
            string url;
            using (Device("secret", "Brightness=50", out url))
            {
                Assert.Throws<UnauthorizedException>(() => CgiHttpClient.GetKeyValues(new NetworkCredential("admin", "wrong"), url));
            }
        }

        [Fact]
        public void PortIsTakenFromTheAddressOrTheDefault()
        {
            // Addresses as the device settings hold them: host, optional port, path.
#pragma warning disable 618
            Assert.Equal(8080, AddressParser.ParsePort("127.0.0.1:8080/axis-cgi"));
            Assert.Equal(80, AddressParser.ParsePort("127.0.0.1"));
#pragma warning restore 618
        }

        [Fact]
        public void DeviceFormPostIsAnsweredAfterTheBasicChallengeAndAWrongPasswordIsUnauthorized()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        var identity = (HttpListenerBasicIdentity)context.User.Identity;
                        if (identity.Name == "admin" && identity.Password == "secret")
                        {
                            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                            byte[] bytes = Encoding.ASCII.GetBytes("set " + body + "\r\nok\r\n");
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        }
                        else
                        {
                            context.Response.StatusCode = 401;
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"cam\"");
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }) { IsBackground = true }.Start();
            try
            {
                string url = "http://127.0.0.1:" + port + "/cgi-bin/set.cgi";
                Assert.Equal("set brightness=50|ok|", HttpDeviceHelper.PostFormText(new NetworkCredential("admin", "secret"), url, "brightness=50", Encoding.ASCII, true).Replace("\r\n", "|"));
                Assert.Throws<Gardalor.IpDevices.Exceptions.UnauthorizedException>(() => HttpDeviceHelper.PostFormText(new NetworkCredential("admin", "wrong"), url, "brightness=50", Encoding.ASCII));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void RtspPortIsReadFromTheNetworkConfigurationOfAFirmwareFrom3001On()
        {
            // Firmware 3.1 (not below 3.0.0.1) answers the port in its network configuration, RTSPPort(...value=8554).
            var camera = new ActiPluginTests.CgiCamera(target =>
                target.StartsWith("/cgi-bin/SystemInformationConfiguration.cgi") ? "FirmwareVersion(format=version&value=3.1.0.0)\r\n" :
                target.StartsWith("/cgi-bin/NetworkConfiguration.cgi") ? "NetWorkConfiguration(groupID=1000&RTSPName=\"LIVE\"&RTSPPort(description=\"RTSP\"&min=0&max=65535&value=8554)&HTTPv6Port=80)" :
                target.StartsWith("/cgi-bin/getcamera.cgi") ? "rtspPort=\"7554\";" : "");
            try
            {
                var client = new CameraHttpClient(ActiPluginTests.CameraOnPort(camera.Port));
                Assert.False(client.IsNewFw());
                Assert.Equal(8554, client.GetRtspPort());
                Assert.DoesNotContain("/cgi-bin/getcamera.cgi", camera.Requests);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
