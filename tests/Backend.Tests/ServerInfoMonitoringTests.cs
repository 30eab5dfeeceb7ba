using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's "serverinfo" raw request (078 ServerInfoRequestProcessor, registered by ConfigStorageModule) as the
    // monitoring agent's ServerInfoPoller polls it on the server its stored configuration names: refused while the
    // licence leaves monitoring out (the server without a key), answered with the server's state once it does not.
    [Collection("Environment.ExitCode")]
    public class ServerInfoMonitoringTests
    {
        // The main server as Server.exe runs it, but with the licence's outcome that leaves monitoring in.
        private class MonitoringLicensedModule : SingleServerConfigModule
        {
            public override void RegisterServices(ServiceRegistry2 builder, ExecutionContext context)
            {
                base.RegisterServices(builder, context);
                builder.RegisterInstance(new DisabledFeaturesInfo(true, false));
            }
        }

        [Fact]
        public void PollerGetsTheServersInfoOnlyWhileMonitoringIsLicensed()
        {
            Assert.Null(Poll<SingleServerConfigModule>());

            var info = Poll<MonitoringLicensedModule>();
            Assert.NotNull(info);
            Assert.Equal(new VersionInfo().ProductVersion(), info.ServerVersion);
            Assert.Equal(ServerStates.Failed.ToString(), info.ServerState);
            var camera = Assert.Single(info.Cameras);
            Assert.Equal("cam", camera.Name);
            Assert.Empty(info.Clients);
            Assert.NotNull(info.Problems.ArchiveErrors);
        }

        // Starts the server, gives its configuration one channel and enables its monitoring, and has the agent's
        // poller fetch the server's info once.
        private static Gardalor.Monitoring.ServerMonitoringInfo Poll<TModule>() where TModule : RegistrationModule, new()
        {
            var run = CameraServiceFactory.RunService<TModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var config = reader.TryGetSingleServerConfig().Config;
                var channel = new SecChannel { Name = "cam", Ip = "127.0.0.1:1" };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = config.Servers.First().Id };
                config.MonitoringInfo = new MonitoringInfo { MonitoringIsEnabled = true, ServerForMonitoring = new List<Guid> { config.Servers.First().Id } };
                var state = new MonitoringState();
                new ServerInfoPoller(state, new ConfigCache(reader, 0)).FetchServerInfo();
                return state.BuildWorkstationInfo(Guid.Empty, null, null).ServerInfo;
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
