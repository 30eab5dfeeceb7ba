using System;
using System.Reflection;
using System.Threading;
using Gardalor;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Unread31bTests
    {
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
