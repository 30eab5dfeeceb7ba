using System;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class HlicTests
    {
        private sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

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

        private static void WaitForTickAfter(ArchiveManager2 archive, int tick)
        {
            for (var i = 0; i < 50 && archive.LastWorkTickCount == tick; i++)
                Thread.Sleep(100);
        }

        // On its first start the server shuts down an archive already running before it starts it again: the state
        // goes Uninitialized -> Run -> Stop -> Run, and the worker whose work tick the archive watchdog reads runs again
        // after the restart.
        [Fact]
        public void ArchiveRestartsAfterShutdown()
        {
            var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N") + ".xml")), false, new ArchiveDrivesService(), new Archive7Tests.NoDecoding(), new ConfigReader());
            Assert.Equal(ArchiveSystemState.Uninitialized, archive.GetSystemState());

            archive.Init();
            Assert.Equal(ArchiveSystemState.Run, archive.GetSystemState());
            WaitForTickAfter(archive, 0);
            Assert.NotEqual(0, archive.LastWorkTickCount);

            archive.Shutdown();
            Assert.Equal(ArchiveSystemState.Stop, archive.GetSystemState());
            var tick = archive.LastWorkTickCount;
            Thread.Sleep(1500);
            Assert.Equal(tick, archive.LastWorkTickCount);

            archive.Init();
            Assert.Equal(ArchiveSystemState.Run, archive.GetSystemState());
            WaitForTickAfter(archive, tick);
            Assert.NotEqual(tick, archive.LastWorkTickCount);
            archive.Shutdown();
        }
    }
}
