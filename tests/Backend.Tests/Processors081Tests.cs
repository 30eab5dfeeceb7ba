using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // 081's binary request processors as the ConnectionModule registers them, answered by the server's request
    // manager on 127.0.0.1.
    [Collection("Environment.ExitCode")]
    public class Processors081Tests
    {
        private sealed class ConfigModule : RegistrationModule
        {
            public static readonly CommonConfig Config = new CommonConfig { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("rootpass") };

            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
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

        // The super user fetches the server's logs: while the logs folder is zipped the answer carries the work's
        // status, then the zip itself (in packets one after another, the last marked).
        [Fact]
        public void TheSuperUserGetsTheServersLogsFolderZipped()
        {
            var logs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            Directory.CreateDirectory(logs);
            var log = Path.Combine(logs, "Processors081Tests.log");
            File.WriteAllText(log, "a line of the log");
            var app = new App(FreePort());
            var run = CameraServiceFactory.RunService<ConfigModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var answer = ServerExecutor.Send(new GetLogsRequest(app.Url, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"))));

                var packets = answer.SkipWhile(item => !(item is GetLogsRequest.Packet)).Cast<GetLogsRequest.Packet>().ToList();
                Assert.True(packets.Last().IsLast);
                Assert.Equal(packets.Select((item, i) => packets.Take(i).Sum(before => (long)before.Data.Length)), packets.Select(item => (long)item.Position));
                var zip = packets.SelectMany(item => item.Data).ToArray();
                Assert.Equal("PK", Encoding.ASCII.GetString(zip, 0, 2));
                Assert.Contains("Processors081Tests.log", Encoding.ASCII.GetString(zip));
                Assert.All(answer.Take(answer.Count - packets.Count), status => Assert.Equal(GetLogsRequest.Status.DocumentCreationInProgress, status));
            }
            finally
            {
                run.Stop();
                File.Delete(log);
            }
        }
    }
}
