using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Exceptions;
using Gardalor.IpDevices.Exceptions;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // it sets the host's log manager, as the other camera tests do
    public class Devices4Tests
    {
        public Devices4Tests()
        {
            // The camera plug-ins' log, as the server's plug-in host sets it.
            LogFacade.LogManager = new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "devices4-log-" + Guid.NewGuid().ToString("N")), "Cameras");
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
                Assert.Equal("b", values["title=a"]);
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
    }
}
