using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    // The common configuration as a server reads it: the server's own, reserved and replicated channels by their
    // bindings; the configuration readers CommonConfigModule binds; and the main server's first start, where a server
    // with no configuration makes a one-server configuration (empty super account) and saves the store's location it
    // creates on itself under that account (ServerStorageInitializer → StorageAccessService.SaveStorageInfo, which lets
    // only who may configure do it).
    public class CommonConfigTests
    {
        private static SecChannel AddChannel(CommonConfig config, string name, ChannelBindings bindings)
        {
            var channel = new SecChannel { Name = name };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            if (bindings != null)
                config.ChannelsBindings[channel.Id] = bindings;
            return channel;
        }

        // The server takes its own, its reserved and its replicated channels from the common configuration by the
        // role the channel's bindings give it; a channel without bindings belongs to no server.
        [Fact]
        public void ServerChannelListsFollowTheBindings()
        {
            var server = Guid.NewGuid();
            var other = Guid.NewGuid();
            var config = new CommonConfig();
            var own = AddChannel(config, "own", new ChannelBindings { ServerId = server, ReservedServerId = other });
            var reserved = AddChannel(config, "reserved", new ChannelBindings { ServerId = other, ReservedServerId = server });
            var replicated = AddChannel(config, "replicated", new ChannelBindings { ServerId = other, ReplicationServerId = server });
            AddChannel(config, "unbound", null);

            Assert.Equal(new[] { own.Id }, config.GetServerChannels(server).Select(c => c.Id));
            Assert.Equal(new[] { reserved.Id }, config.GetServerReservedChannels(server).Select(c => c.Id));
            Assert.Equal(new[] { replicated.Id }, config.GetReplicationChannels(server).Select(c => c.Id));
            Assert.Equal(new[] { own.Id }, config.GetServerReservedChannels(other).Select(c => c.Id));
        }

        public sealed class StoredConfigReader : ICommonConfigReader
        {
            public CommonConfig Config;

            public CommonConfig GetCommonConfig()
            {
                if (Config == null)
                    throw new CommonConfigNotFoundException();
                return Config;
            }
        }

        // The configuration readers CommonConfigModule binds read the common configuration the registered
        // reader holds at each call: nothing while it has none, the servers and channel bindings once it has.
        [Fact]
        public void ConfigReadersOfTheCommonConfigModuleFollowTheReadersConfiguration()
        {
            var registry = new ServiceRegistry2();
            var reader = new StoredConfigReader();
            registry.RegisterInstance(reader);
            new CommonConfigModule<StoredConfigReader>().RegisterServices(registry, new ExecutionContext(new CommandLineOptions(new string[0], false)));
            var general = registry.Resolve<IGeneralConfigParamsReader>();
            var servers = registry.Resolve<IMultiServerConfigReader>();
            var channelId = Guid.NewGuid();

            Assert.False(general.ConfigExists);
            Assert.False(servers.ConfigExists);
            Assert.Empty(servers.Servers);
            Assert.Null(servers.FindServerByChannel(channelId));
            Assert.Throws<CommonConfigNotFoundException>(() => general.Name);

            var config = new CommonConfig("Site");
            var server = new SecServer { Id = Guid.NewGuid(), Name = "Server 1" };
            config.AddServer(server);
            config.ChannelsBindings[channelId] = new ChannelBindings { ServerId = server.Id };
            reader.Config = config;

            Assert.True(general.ConfigExists);
            Assert.Equal("Site", general.Name);
            Assert.Equal(config.RevId, general.RevId);
            Assert.Same(server, servers.FindServerByChannel(channelId));
            Assert.Equal("Server 1", servers.GetServerName(server.Id));
            Assert.Null(servers.FindServer(Guid.NewGuid()));
            Assert.Equal(new[] { server.Id }, servers.Servers.Select(s => s.Id).ToArray());
        }

        [Fact]
        public void ANewServersEmptySuperAccountMayConfigureItsOwnConfig()
        {
            var config = new CommonConfig();

            Assert.True(config.CanConfigure(AuthInfo.CreateFromStrings(config.SuperUser, config.SuperPass)));
            Assert.False(config.CanConfigure(AuthInfo.CreateFromStrings("", "wrong")));
        }
    }
}
