using System;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // Binary requests of the ConnectionModule's processors, answered by the server's request manager on 127.0.0.1.
    [Collection("Environment.ExitCode")]
    public class ClientServer5Tests
    {
        private sealed class ConfigModule : RegistrationModule
        {
            public static CommonConfig Config;

            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.Register<IGeneralConfigParamsReader, GeneralConfigParamsReader>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly string Url;
            public ClientServerMgr Manager;

            public App(int port) { Url = "http://127.0.0.1:" + port + "/"; }

            public void Construct(IServiceLocator serviceLocator)
            {
                Manager = serviceLocator.Resolve<ClientServerMgr>();
                Manager.Start(Url);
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

        private static T Run<T>(CommonConfig config, Func<string, T> request)
        {
            ConfigModule.Config = config;
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<ConfigModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                return request(app.Url);
            }
            finally
            {
                run.Stop();
            }
        }

        // A client may learn which configuration the server holds before it logs in, but the request needs the
        // licence, which is not joined to requests: it is refused (403), whatever the credentials.
        [Fact]
        public void TheConfigurationInfoRequestStaysBehindTheLicenceCheck()
        {
            var config = new CommonConfig { Id = Guid.NewGuid(), RevId = Guid.NewGuid(), TimeStamp = new DateTime(2026, 1, 2, 3, 4, 5) };
            var refused = Run(config, url => Assert.Throws<WebException>(() => ServerExecutor.Execute(new ServerConfigurationInfoRequest(url, AuthInfo.CreateFromStrings("nobody", "x")))));
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
        }

        // Any known user reads the server's clock; setting it takes a user who may configure the server
        // (or the super user): others are denied before the clock is touched.
        [Fact]
        public void AUserReadsTheServerClockButMayNotSetItWithoutConfigureRights()
        {
            var group = new UserGroup { CanConfigure = false };
            var config = new CommonConfig { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("rootpass") };
            config.AddUserGroup(group);
            config.AddUser(new User { Name = "anna", PassHash = MD5Helper.MD5Hash("pass"), Group = group });
            var anna = AuthInfo.CreateFromStrings("anna", MD5Helper.MD5Hash("pass"));
            var before = DateTime.UtcNow;
            var answers = Run(config, url => new[]
            {
                ServerExecutor.Execute(new SetOrGetTimeRequest(url, anna, SetOrGetTimeRequest.SetOrGetTimeAction.Get, 0)),
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new SetOrGetTimeRequest(url, anna, SetOrGetTimeRequest.SetOrGetTimeAction.Set, new DateTime(2000, 1, 1).Ticks)))
            });
            var status = (SetOrGetTimeRequest.McTimeStatus)answers[0];
            Assert.InRange(new DateTime(status.UtcTicks, DateTimeKind.Utc), before, DateTime.UtcNow);
            Assert.Equal(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now), status.UtcOffset);
            Assert.Equal("SetOrGetTimeRequestProcessor", ((Exception)answers[1]).Message);
        }
    }
}
