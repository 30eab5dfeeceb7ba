using System;
using System.Reflection;
using System.Threading;
using DordeTec;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using Gardalor.Server;
using Xunit;

namespace Backend.Tests
{
    // 022's standalone server as its start joins it (its WPF window does not run under Mono): StandaloneModule registers
    // the server's modules (GardalorServicesModule) with the standalone's services, the server (ServerBuilder, 014's
    // ServerHost) runs, and the status its window and tray show comes from the running server (ServerInfoSource, as
    // StandaloneConstructor.Construct builds the chain, read as StandaloneInfoUpdater reads it).
    [Collection("Environment.ExitCode")]
    public class StandaloneServerTests
    {
        [Fact]
        public void TheStandaloneModuleRunsTheServerAndItsStatusComesFromTheRunningServer()
        {
            var run = CameraServiceFactory.RunService<StandaloneModule>(new ServerHost(), new CommandLineOptions(new string[0], false));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var services = run.Services;
                Assert.Equal(InstallationTypes.Standalone, services.TryResolve<ISelfDiagnosticsCollector>().InstallationType);
                var configReader = services.TryResolve<ISingleServerConfigReader>();
                var source = new DeviceRightControlState(new DeviceInfoHolder(new ServerInfoSource(configReader, services.TryResolve<IOverlayRenderer>(),
                    services.TryResolve<IScreenshotMaker>(), services.TryResolve<IProcessServices>(), services.TryResolve<IServerReserving>())));

                // The updater's tick reads the info once the server's state has changed since it last looked.
                Assert.True(ServerStatusTracker.IsStatusChanged());
                Assert.False(ServerStatusTracker.IsStatusChanged());
                var info = new StandaloneInfo(source.GetServerInfo());
                // Without a licence key the server does not run its channels: not active, nothing to configure.
                Assert.Equal(configReader.GetServerPort(), info.ServerPort);
                Assert.False(info.IsServerActive);
                Assert.False(info.IsInvalidServer);
                Assert.True(info.IsLicenceCorrect);
                Assert.Contains(info.ServerPort.ToString(), info.GetStandaloneInfoString());
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The standalone application sets the standalone mode (GeneralConfig.IsStandaloneMode) before it builds its
        // server; the server's start (ServerHost.Start2) then leaves the gateway alone: no gateway client is made.
        [Fact]
        public void StandaloneServerStartsWithoutTheGateway()
        {
            var host = new ServerHost();
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(host, new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            GeneralConfig.IsStandaloneMode = true;
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                // Start2 runs under the start lock once the configuration is applied: when it has begun (its start time
                // is set) and the lock is free, it has ended.
                for (var i = 0; i < 1200 && host.StartedAtUtc == default(DateTime); i++)
                    Thread.Sleep(100);
                Assert.NotEqual(default(DateTime), host.StartedAtUtc);
                var startLocker = typeof(ServerHost).GetField("startLocker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host);
                lock (startLocker)
                {
                    var gatewayClient = typeof(ServerHost).GetField("ServerCache", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host);
                    Assert.Null(gatewayClient);
                }
            }
            finally
            {
                GeneralConfig.IsStandaloneMode = false;
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
