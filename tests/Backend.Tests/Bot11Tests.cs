using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Bot11Tests
    {
        // The storage's full configuration: here this server's own (a clean machine's server keeps no storage).
        private sealed class OwnConfig : IMultiServerConfigProvider
        {
            private readonly ISingleServerConfigReader _reader;
            public OwnConfig(ISingleServerConfigReader reader) { _reader = reader; }
            public event System.Action ConfigChanged { add { } remove { } }
            public CommonConfig GetFullConfig() { return _reader.TryGetSingleServerConfig().Config; }
            public System.Guid GetDeviceId() { return _reader.TryGetServerId(); }
            public void Refresh() { }
        }

        // The bot's real-time events: started against the running server, the subscriber takes the full configuration,
        // opens an info channel to each of its servers on this server's own port and
        // subscribes the channels with face analytics; stopped, it lets go of them.
        [Fact]
        public void ChannelEventSubscriberOpensTheServersInfoChannels()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var provider = new OwnConfig(reader);
                var subscriber = new ChannelEventSubscriber(reader, provider);

                var before = InfoChannel.GetAllInfoChannels().ToList();
                subscriber.Start();
                var full = provider.GetFullConfig();
                Assert.NotNull(full);
                Assert.NotEmpty(full.Servers);
                // One new info channel a server of the configuration.
                Assert.Equal(full.Servers.Count(), InfoChannel.GetAllInfoChannels().Count(c => !before.Contains(c)));
                subscriber.Stop();
            }
            finally
            {
                InfoChannel.StopAllInfoChannels();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
