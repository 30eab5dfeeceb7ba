using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.ClientServer.RawProcessors.MotionFragments;
using Gardalor.ClientServer.Requests;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.Watchdog;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;
using Gardalor.Network.WebSockets;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // 081's HTTP (raw) request processors (its ClientServer folder) as ConnectionModule registers them with the
    // server's run: the request manager (ClientServerMgr, started on 127.0.0.1 on a free port) answers each request
    // with the processor registered for the request's name (web-socket support: Mono's listener takes no web sockets),
    // as the running main server does without a licence key when a client sends them over HTTP: the web files, the
    // site's integrations and the gateway, the older clients' requests, "data", "mjpeg" (MjpegRequestProcessor),
    // "silverlight" (SilverlightRequestProcessor), "hls" and "cameras".
    [Collection("Environment.ExitCode")]
    public class HttpProcessorsTests
    {
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }
        }

        // The server's settings as the configuration holds them (the gateway's port among them).
        // (One the tests of this class, which run one at a time, each start afresh.)
        private sealed class SettingsCache : IServerSettingsCache
        {
            public static ServerSettings Settings = new ServerSettings();
            public ServerSettings GetCachedServerSettings() { return Settings; }
        }

        private sealed class GatewayModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IServerSettingsCache>(new SettingsCache());
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly int Port;
            public ClientServerMgr Manager;

            public App(int port) { Port = port; }

            public void Construct(IServiceLocator serviceLocator)
            {
                Manager = serviceLocator.Resolve<ClientServerMgr>();
                Manager.Start("http://127.0.0.1:" + Port + "/");
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { Manager.Dispose(); }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The answer's head and body as they come on the wire.
        private static string RawGet(int port, string path, string headers = "")
        {
            using (var client = new TcpClient())
            {
                client.ReceiveTimeout = 4000;
                client.Connect(IPAddress.Loopback, port);
                var stream = client.GetStream();
                var request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1:" + port + "\r\nConnection: close\r\n" + headers + "\r\n");
                stream.Write(request, 0, request.Length);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        [Fact]
        public void TheWebRequestServesTheFilesUnderWebBesideTheProgramAndRefusesOneItLacks()
        {
            var webFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web");
            var created = !Directory.Exists(webFolder);
            Directory.CreateDirectory(webFolder);
            var page = Path.Combine(webFolder, "httpprocessorstests.html");
            File.WriteAllText(page, "<html>web client</html>");
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var answer = RawGet(app.Port, "/web/httpprocessorstests.html");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("Content-Type: text/html", answer);
                Assert.Contains("Cache-Control: private", answer);
                Assert.EndsWith("\r\n\r\n<html>web client</html>", answer);

                // A file that is not there is refused.
                Assert.StartsWith("HTTP/1.1 400", RawGet(app.Port, "/web/nosuchpage.html"));
            }
            finally
            {
                run.Stop();
                File.Delete(page);
                if (created)
                    Directory.Delete(webFolder);
            }
        }

        [Fact]
        public void TheCrossDomainPolicyIsTheOneUnderWebAndAllowsEveryDomainWithoutIt()
        {
            var webFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Web");
            var created = !Directory.Exists(webFolder);
            var policyFile = Path.Combine(webFolder, "crossdomain.xml");
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                Assert.False(File.Exists(policyFile));
                var answer = RawGet(app.Port, "/crossdomain.xml");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("Content-Type: application/xml", answer);
                Assert.EndsWith("<cross-domain-policy><allow-access-from domain=\"*\" /></cross-domain-policy>", answer);

                Directory.CreateDirectory(webFolder);
                File.WriteAllText(policyFile, "<cross-domain-policy><allow-access-from domain=\"example.org\" /></cross-domain-policy>");
                Assert.EndsWith("\r\n\r\n<cross-domain-policy><allow-access-from domain=\"example.org\" /></cross-domain-policy>",
                    RawGet(app.Port, "/crossdomain.xml"));
            }
            finally
            {
                run.Stop();
                File.Delete(policyFile);
                if (created && Directory.Exists(webFolder))
                    Directory.Delete(webFolder);
            }
        }

        // The gateway (SymeZo) on 127.0.0.1: it answers each request with what it was asked and the request's lifetime.
        private static HttpListener StartGateway(int port, Action<string> asked)
        {
            var gateway = new HttpListener();
            gateway.Prefixes.Add("http://127.0.0.1:" + port + "/");
            gateway.Start();
            new Thread(() =>
            {
                try
                {
                    while (gateway.IsListening)
                    {
                        var context = gateway.GetContext();
                        var text = context.Request.HttpMethod + " " + context.Request.RawUrl + " lifetime=" + context.Request.Headers["rawrequestlifetime"];
                        asked(text);
                        var bytes = Encoding.UTF8.GetBytes(text);
                        context.Response.StatusCode = 200;
                        context.Response.ContentType = "text/plain";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            return gateway;
        }

        [Fact]
        public void TheSiteRequestIsPassedOnToTheGatewayOnItsPortAndItsAnswerComesBack()
        {
            var settings = SettingsCache.Settings = new ServerSettings();
            var gatewayPort = FreePort();
            settings.GatewaySettings.Port = gatewayPort;
            string asked = null;
            var gateway = StartGateway(gatewayPort, text => asked = text);
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<GatewayModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var answer = RawGet(app.Port, "/site/index.html?channel=1");
                Assert.StartsWith("HTTP/1.1 200", answer);
                Assert.Contains("Content-Type: text/plain", answer);
                Assert.Contains("\r\nGET /site/index.html?channel=1 lifetime=1\r\n", answer);
                Assert.Equal("GET /site/index.html?channel=1 lifetime=1", asked);
                Assert.Contains("\r\nGET /events?responsetype=json lifetime=1\r\n", RawGet(app.Port, "/events?responsetype=json"));

                // With passing on forbidden, the client is sent to the gateway itself, to the same address.
                settings.GatewaySettings.ForbidProxy = true;
                var redirect = RawGet(app.Port, "/mobile/live?channel=2");
                Assert.StartsWith("HTTP/1.1 302", redirect);
                Assert.Contains("Location: http://127.0.0.1:" + gatewayPort + "/mobile/live?channel=2\r\n", redirect);
            }
            finally
            {
                run.Stop();
                gateway.Close();
            }
        }

        [Fact]
        public void TheGatewayRequestsAreRefusedWithoutAGatewayWhenItIsForbiddenAndWhenTheyLoop()
        {
            var settings = SettingsCache.Settings = new ServerSettings();
            var gatewayPort = FreePort();
            string asked = null;
            var gateway = StartGateway(gatewayPort, text => asked = text);
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<GatewayModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                // No gateway port in the settings: no gateway is found.
                Assert.StartsWith("HTTP/1.1 404", RawGet(app.Port, "/mobile/"));

                settings.GatewaySettings.Port = gatewayPort;
                settings.GatewaySettings.ForbidGateway = true;
                Assert.StartsWith("HTTP/1.1 403", RawGet(app.Port, "/mobile/"));

                // A request that has gone through the gateway more than four times is not passed on again.
                settings.GatewaySettings.ForbidGateway = false;
                Assert.StartsWith("HTTP/1.1 500", RawGet(app.Port, "/mobile/", "rawrequestlifetime: 5\r\n"));
                Assert.Null(asked);
            }
            finally
            {
                run.Stop();
                gateway.Close();
            }
        }

        internal static string GetAs(string user, string url)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
                return client.DownloadString(url);
            }
        }

        // The raw requests of the configurator's older clients (ConnectionModule): the channels' ids and names for a
        // configuring user only ("config"), the archive drives' health ("hddstatus"); and the requests behind the
        // licence (sound to a camera, plug-in commands, the plate recognition licence) are refused without a key.
        [Fact]
        public void OlderRawRequestsAnswerAndLicensedOnesAreRefused()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                Assert.Contains("ArrayOfChannelInfo", GetAs("admin", url + "config"));
                Assert.Equal("Access denied", GetAs("viewer", url + "config"));
                var status = System.Xml.Linq.XElement.Parse(GetAs("viewer", url + "hddstatus"));
                Assert.Equal(ServerStates.Failed.ToString(), status.Descendants().Single(e => e.Name.LocalName == "ServerState").Value);

                var command = new Gardalor.Analysis.PluginCommand { PluginId = Guid.NewGuid(), ChannelIds = new List<Guid> { Guid.NewGuid() }, ObjectBytes = BinarySerializer.Serialize("cmd") };
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new ExecutePluginCommandRequest(url, ServerUpdateTests.Admin, command)));
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new PluginCommandRequest(url, ServerUpdateTests.Admin, command)));
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new ProxyRequest(new ServerUrls(url), Guid.NewGuid(), ServerUpdateTests.Admin) { IsVideo = true, RequesterId = Guid.NewGuid() }));

                // Sound frames cannot cross the built wire (frames are not serializable): the sound request is handed to
                // its processor by the server's locator, as the wire would; a user whose group may not send sound is
                // refused, and a frame for a channel the server does not run is answered with the error.
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "speaker", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Speakers", CanTransmitSound = true } });
                var speaker = AuthInfo.CreateFromStrings("speaker", MD5Helper.MD5Hash("pass"));
                var locator = services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50129), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var refused = new ProxyContiniousInputSoundRequest(new ServerUrls(url), Guid.NewGuid(), ServerUpdateTests.Viewer, Guid.NewGuid(), null);
                Assert.Throws<ServerAccessDeniedException>(() => locator.ProcessRequest(refused, new RequestParameters(client, new MemoryStream(), null, null, null, ServerUpdateTests.Viewer, null)).Process(refused));
                var answer = new MemoryStream();
                var sound = new ProxyContiniousInputSoundRequest(new ServerUrls(url), Guid.NewGuid(), speaker, Guid.NewGuid(), null);
                var processor = locator.ProcessRequest(sound, new RequestParameters(client, answer, null, null, null, speaker, null));
                Assert.IsType<OutputSoundRequestProcessor>(processor);
                processor.Process(sound);
                answer.Position = 0;
                Assert.IsType<ServerResponseError>(BinarySerializer.DeserializeSafe(answer));
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new Gardalor.ClientServer.PluginLicensing.PlateRecognitionLicenseInfoRequest(url, ServerUpdateTests.Admin)));
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new Gardalor.ClientServer.PluginLicensing.ActivateTrialPlateRecognitionLicenseRequest(url, ServerUpdateTests.Admin, Gardalor.PluginsLicensing.PlateRecognitionLicenseType.Trial)));
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new AdditionalPluginInfoRequest(url, ServerUpdateTests.Admin, Guid.NewGuid())));
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new ProxyDeviceArchiveFragmentsRequest(new ServerUrls(url), Guid.NewGuid(), ServerUpdateTests.Admin) { StartTime = DateTime.UtcNow.AddHours(-1), EndTime = DateTime.UtcNow }));
                Assert.Equal(HttpStatusCode.Forbidden, ServerUpdateTests.Refusal(new ProxyDeviceArchiveFramesRequest(new ServerUrls(url), Guid.NewGuid(), ServerUpdateTests.Admin) { StartTime = DateTime.UtcNow.AddHours(-1) }));
            });
        }

        internal static HttpStatusCode Get(string url, out string body)
        {
            try
            {
                using (var client = new WebClient())
                    body = client.DownloadString(url);
                return HttpStatusCode.OK;
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                body = null;
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void RawRequestsOn127001AreAnsweredByTheirRegisteredProcessors()
        {
            var app = new ClientServerRequestsTests.App(ClientServerRequestsTests.FreePort());
            var run = CameraServiceFactory.RunService<ClientServerRequestsTests.RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "clientaccesspolicy.xml", out var policy));
                Assert.Contains("<access-policy>", policy);
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "session_keep_alive?id=1", out var keepAlive));
                Assert.Equal("", keepAlive);
                Assert.Equal(HttpStatusCode.NotFound, Get(app.Url + "nosuchrequest", out _));
                // The answer's format is the one the query asks for, XML when it asks none.
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "websocketsupport?responsetype=json", out var json));
                Assert.Equal("{\r\n  \"IsWebSocketSupported\": false\r\n}".Replace("\r\n", Environment.NewLine), json);
                Assert.Equal(HttpStatusCode.OK, Get(app.Url + "websocketsupport", out var xml));
                Assert.Contains("<IsWebSocketSupported>false</IsWebSocketSupported>", xml);
            }
            finally
            {
                run.Stop();
            }
        }

        private static CommonConfig Config;

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        private sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        private sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
        }

        // ConnectionModule over a configuration of the server's own, fresh settings and no licence.
        private sealed class UnlicensedRootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
            }
        }

        // The request manager started on the given address.
        private sealed class AppAtUrl : IChannelEvents
        {
            private readonly string _url;
            private ClientServerMgr _manager;
            public AppAtUrl(string url) { _url = url; }
            public void Construct(IServiceLocator serviceLocator)
            {
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(_url);
            }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        private static ServiceRun Run(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<UnlicensedRootModule>(new AppAtUrl(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        private static HttpWebRequest Request(string url, string user, string password)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            request.KeepAlive = false;
            return request;
        }

        private static string Refusal(HttpWebRequest request)
        {
            var refused = Assert.Throws<WebException>(() => request.GetResponse().Dispose());
            using (var answer = (HttpWebResponse)refused.Response)
            using (var reader = new StreamReader(answer.GetResponseStream()))
            {
                Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                return reader.ReadToEnd();
            }
        }

        // "data" (several channels' video in one answer for a client session): a session's answer opens with a keep-alive
        // part, a second opening of the same session or a request without one is refused, and an archive query that the
        // session's update adds and that can't be read ends in the stream's "Archive read error" part.
        [Fact]
        public void DataSessionStreamsItsQueriesAndRefusesASecondOpening()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            HttpWebResponse stream = null;
            try
            {
                Assert.Equal("parameter session not defined", Refusal(Request(url + "data", "root", passHash)));
                var unauthorized = Assert.Throws<WebException>(() => Request(url + "data", "root", "wrong").GetResponse().Dispose());
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)unauthorized.Response).StatusCode);

                var session = Guid.NewGuid();
                stream = (HttpWebResponse)Request(url + "data?session=" + session, "root", passHash).GetResponse();
                var reader = new StreamReader(stream.GetResponseStream(), Encoding.ASCII);
                Assert.Equal("--myboundary", reader.ReadLine());
                Assert.Equal("Content-Type: text/plain", reader.ReadLine());
                Assert.Equal("Content-Length: 0", reader.ReadLine());

                Assert.Equal("parameter session already exists on serever", Refusal(Request(url + "data?session=" + session, "root", passHash)));

                var query = new DataQueryParams();
                query.QueryCameras.Add(new DataQueryChannelParams { QueryId = Guid.NewGuid(), ChannelId = Guid.NewGuid(), IsArchive = true });
                var update = Request(url + "data?session=" + session + "&update=1", "root", passHash);
                update.Method = "POST";
                using (var body = update.GetRequestStream())
                    new XmlSerializer(typeof(DataQueryParams)).Serialize(body, query);
                update.GetResponse().Dispose();

                string line;
                var ended = false;
                while (!ended && (line = reader.ReadLine()) != null)
                    ended = line.Contains("Archive read error") || line.Contains("End of archive");
                Assert.True(ended);
            }
            finally
            {
                stream?.Close();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // "mjpeg" (a channel's pictures as a stream of JPEG parts): the running server makes its processor (with the
        // archive and the frame decoding its modules give), asks for credentials, and refuses a signed-in user's request
        // without parameters or without a channel with the reason.
        [Fact]
        public void MjpegRefusesARequestWithoutAChannelItCanStream()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            MotionFragmentsTests.Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = MotionFragmentsTests.Run(out var url);
            try
            {
                Assert.Equal(HttpStatusCode.Unauthorized, MotionFragmentsTests.Status(url + "mjpeg?channelid=" + Guid.NewGuid(), null, null));
                Assert.Equal(HttpStatusCode.BadRequest, MotionFragmentsTests.Status(url + "mjpeg", "root", passHash, out var noParams));
                Assert.Contains("Params required", noParams);
                Assert.Equal(HttpStatusCode.BadRequest, MotionFragmentsTests.Status(url + "mjpeg?speed=1", "root", passHash, out var noChannel));
                Assert.Contains("Channel name or id should be determined in URL query", noChannel);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // "silverlight" is answered by the server's static files' processor without credentials: a file it does not
        // have gets its default answer (400), where an unknown request is 404.
        [Fact]
        public void SilverlightIsAnsweredByTheStaticFilesProcessor()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                Assert.Equal(HttpStatusCode.BadRequest, ServerUpdateTests.Status(url + "silverlight/" + Guid.NewGuid() + ".xap", null));
                Assert.Equal(HttpStatusCode.NotFound, ServerUpdateTests.Status(url + "nosuchrequest" + Guid.NewGuid().ToString("N"), null));
            });
        }

        // The answer's status and body to a POST of the body (a GET without one) as the user (no credentials for a null
        // user).
        internal static Tuple<HttpStatusCode, string> Post(string url, string user, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = body == null ? "GET" : "POST";
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
            if (body != null)
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return Tuple.Create(response.StatusCode, reader.ReadToEnd());
        }

        // The server's cameras with the analytics modules attached to each ("getcameraswithanalystmodules"), as JSON,
        // read from the server's own configuration, for a signed-in user only.
        [Fact]
        public void TheCamerasAnalyticsModulesAreListedFromTheServersConfiguration()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var config = services.Resolve<ISingleServerConfigReader>().TryGetSingleServerConfig().Config;
                var channel = new SecChannel { Id = Guid.NewGuid(), Name = "cam" };
                var analyst = Guid.NewGuid();
                channel.AnalyticModules.Add(analyst);
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                var answer = HttpProcessorsTests.GetAs("viewer", url + "getcameraswithanalystmodules");
                Assert.Equal("[{\"CameraId\":\"" + channel.Id + "\",\"AnalystIds\":[\"" + analyst + "\"]}]", answer);
                var refused = Assert.Throws<WebException>(() => new WebClient().DownloadString(url + "getcameraswithanalystmodules"));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            });
        }

        // A channel's HLS video ("hls") is passed on to the gateway on the port of the server's settings and the gateway's
        // answer comes back; with no gateway port the request is refused with its reason.
        [Fact]
        public void HlsIsPassedOnToTheGatewayAndItsAnswerComesBack()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var settings = services.Resolve<ISingleServerConfigReader>().TryGetServerSettings();
                settings.GatewaySettings.Port = 0;
                var refused = Post(url + "hls/live.m3u8?channelid=1", "viewer", null);
                Assert.Equal(HttpStatusCode.BadRequest, refused.Item1);
                Assert.Contains("\"error_message\": \"No end point\"", refused.Item2);

                var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                settings.GatewaySettings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                var gateway = new HttpListener();
                gateway.Prefixes.Add("http://127.0.0.1:" + settings.GatewaySettings.Port + "/");
                gateway.Start();
                try
                {
                    var served = gateway.BeginGetContext(result =>
                    {
                        var context = gateway.EndGetContext(result);
                        var bytes = Encoding.UTF8.GetBytes("#EXTM3U " + context.Request.RawUrl);
                        context.Response.ContentType = "application/vnd.apple.mpegurl";
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }, null);
                    var answer = Post(url + "hls/live.m3u8?channelid=1", "viewer", null);
                    Assert.Equal(HttpStatusCode.OK, answer.Item1);
                    Assert.Equal("#EXTM3U /hls/live.m3u8?channelid=1&localrequest=true", answer.Item2);
                    Assert.True(served.IsCompleted);
                }
                finally
                {
                    gateway.Close();
                }
            });
        }

        // The cameras this server runs, with their devices, as XML ("cameras", no sign-in).
        [Fact]
        public void TheCamerasListIsTheXmlOfTheServersCameras()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var answer = DortevikIntegrationTests.Get(url + "cameras");
                Assert.Equal(HttpStatusCode.OK, answer.Item1);
                // A fresh server runs no camera yet.
                var root = System.Xml.Linq.XElement.Parse(answer.Item2.Trim('\uFEFF'));
                Assert.Equal(System.Xml.Linq.XName.Get("Cameras", "http://www.video-vendor.example"), root.Name);
                Assert.Empty(root.Elements());
            });
        }
    }
}
