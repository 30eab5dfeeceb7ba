using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Requests;
using Gardalor.ClientServer.Watchdog;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // The diagnostics requests of 081's ClientServer folder (the computer's adapters, drives, commands and watchdog;
    // the server's logs), registered by the server's modules (ConnectionModule, DiagnosticsModule) and answered by a
    // running server (no licence key) as a client sends them over HTTP on 127.0.0.1.
    [Collection("Environment.ExitCode")]
    public class DiagnosticsRequestsTests
    {
        // The computer's requests (DiagnosticsModule): its network adapters and drives are listed for a configuring
        // user; a viewer may not restart the computer or set an adapter; no hardware watchdog is attached.
        [Fact]
        public void TheComputersRequestsAreAnsweredToAConfiguringUserOnly()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                Assert.IsType<List<NetworkAdapterInfo>>(ServerExecutor.Execute(new GetNetworkAdaptersRequest(url, ServerUpdateTests.Admin)));
                var drives = Assert.IsType<List<DriveHardwareSmartInfo>>(ServerExecutor.Execute(
                    new DriveHardwareRequest(url, ServerUpdateTests.Admin, DriveHardwareRequest.SetDriveHardwaresAction.Get, null)));
                Assert.All(drives, d => Assert.False(string.IsNullOrEmpty(d.RelatedHardDiskPartitionsMounPoint)));
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new DriveHardwareRequest(url, ServerUpdateTests.Viewer, DriveHardwareRequest.SetDriveHardwaresAction.Get, null)));
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new NvrCommandsRequest(url, ServerUpdateTests.Viewer, NvrCommandsRequest.CommandType.Turn_Off, null)));
                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Execute(
                    new SetNetworkAdapterRequest(url, ServerUpdateTests.Viewer, new NetworkAdapterInfo { ServiceName = "eth0", IsDhcpEnabled = true })));
                Assert.Null(ServerExecutor.Execute(new WatchdogRequest(url, null, WatchdogRequestAction.GetComportInfo, null)));
                Assert.Throws<WatchdogException>(() => ServerExecutor.Execute(new WatchdogRequest(url, null, WatchdogRequestAction.GetInfo, "COM1")));
            });
        }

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
            var log = Path.Combine(logs, "DiagnosticsRequestsTests.log");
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
                Assert.Contains("DiagnosticsRequestsTests.log", Encoding.ASCII.GetString(zip));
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
