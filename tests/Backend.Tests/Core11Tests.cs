using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // Part core11: the raw requests it brought in, each answered through the running server's ConnectionModule.
    [Collection("Environment.ExitCode")]
    public class Core11Tests
    {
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

        private sealed class RootModule : RegistrationModule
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

        private sealed class App : IChannelEvents
        {
            private readonly string _url;
            private ClientServerMgr _manager;
            public App(string url) { _url = url; }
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
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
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
    }
}
