using System;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // Part params31c: parameters the written methods dropped, through the running server as Web78Tests runs it.
    [Collection("Environment.ExitCode")]
    public class Params31cTests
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

        private sealed class NoChannels : Gardalor.RealTimeFrameProviding.IRtChannelsProvider
        {
            public bool IsRealTimeCameraChannelExist(Guid channelId) => false;
            public Gardalor.RealTimeFrameProviding.RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) => null;
            public System.Collections.Generic.IEnumerable<Gardalor.RealTimeFrameProviding.RealTimeCameraChannel> GetAllRealTimeCameraChannels() =>
                new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel[0];
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
                registry.RegisterInstance<Gardalor.RealTimeFrameProviding.IRtChannelsProvider>(new NoChannels());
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

        // The raw "command" request's answer (078's CommandRequestProcessor hands its query to ResponseSender.Create):
        // "responsetype=json" gives JSON even when the client's Accept type names XML.
        [Fact]
        public void CommandAnswerTakesTheQueryResponseType()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "command?type=getallregisteredevents&responsetype=json");
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + passHash));
                request.Accept = "application/xml";
                request.Timeout = 20000;
                string contentType, body;
                using (var answer = (HttpWebResponse)request.GetResponse())
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    contentType = answer.ContentType;
                    body = reader.ReadToEnd();
                }
                Assert.StartsWith("application/json", contentType);
                Assert.NotEmpty(JArray.Parse(body));
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
