using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class Track12Tests
    {
        // The client search's settings (027's SearchSettingsProvider, which TrackingServiceFactory hands the searches):
        // the indexed channels of each server, read from the configuration; a server whose channels are not indexed
        // is not asked, and the labels show seconds only (milliseconds are off).
        [Fact]
        public void SearchSettingsGroupTheIndexedChannelsByTheirServer()
        {
            var config = new CommonConfig();
            var first = new SecServer { Name = "first" };
            var second = new SecServer { Name = "second" };
            var third = new SecServer { Name = "third" };
            config.AddServer(first);
            config.AddServer(second);
            config.AddServer(third);
            var door = AddChannel(config, "door", true, first);
            AddChannel(config, "yard", false, first);
            var gate = AddChannel(config, "gate", true, second);
            var hall = AddChannel(config, "hall", true, first);
            AddChannel(config, "roof", false, third);

            ISearchSettings settings = new SearchSettingsProvider(new ChannelsConfigReader(new CommonConfigHolder(config)));
            var byServer = settings.ChannelsByServer();

            Assert.Equal(new[] { first.Id, second.Id }.OrderBy(id => id), byServer.Keys.OrderBy(id => id));
            Assert.Equal(new List<Guid> { door, hall }, byServer[first.Id]);
            Assert.Equal(new List<Guid> { gate }, byServer[second.Id]);
            Assert.Equal("T", settings.TimeFormat());
        }

        private static Guid AddChannel(CommonConfig config, string name, bool indexed, SecServer server)
        {
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = name, IsIndexatorEnabled = indexed };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id };
            return channel.Id;
        }
    }
}
