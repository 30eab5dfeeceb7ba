using System;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The channel commands of the config-storage plug-in: the raw "command" request ConfigStorageModule registers, its
    // command found by the request's type and run for the request's user.
    [Collection("Environment.ExitCode")]
    public class ConfigStorageCommandsTests
    {
        private static CommonConfig Config;

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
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

        // The recording mode of a channel's device ("recordingondevice") is refused to a user whose group may not
        // manage recording: the command's arguments are not accepted.
        [Fact]
        public void RecordingModeOnDeviceIsRefusedToAUserWhoMayNotManageRecording()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var channel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
            Config.AddUser(new User { Name = "operator", PassHash = passHash, Group = new UserGroup { Name = "Operators" } });

            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "command?type=recordingondevice&channelid=" + channel.Id + "&recordingmode=cmr");
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("operator:" + passHash));
                var refused = Assert.Throws<WebException>(() => request.GetResponse().Dispose());
                using (var answer = (HttpWebResponse)refused.Response)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                    Assert.Equal("Invalid arguments", reader.ReadToEnd());
                }
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
