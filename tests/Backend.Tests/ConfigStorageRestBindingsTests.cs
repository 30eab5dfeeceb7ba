using System;
using System.Linq;
using ConfigStorage.Rest.Configure.Objects;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The /configure REST objects that change the store's CommonConfig: a channel's server bindings and the removal of
    /// cameras together with the users left without any camera.
    /// </summary>
    public class ConfigStorageRestBindingsTests
    {
        static CommonConfig ConfigWithChannel(out SecChannel channel, out SecServer first, out SecServer second)
        {
            var config = new CommonConfig("system");
            first = new SecServer { Name = "first" };
            second = new SecServer { Name = "second" };
            config.AddServer(first);
            config.AddServer(second);
            channel = new SecChannel { Name = "gate" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.BindChannelToServer(channel.Id, first.Id);
            return config;
        }

        [Fact]
        public void ChannelMovedToAnotherServerKeepsItsPreviousServer()
        {
            var config = ConfigWithChannel(out SecChannel channel, out SecServer first, out SecServer second);
            var mapper = new ChannelServerBindingsMapper();

            mapper.ModifyConfig(config, channel.Id, new RestServerBindingsSettings { OwnerServerId = second.Id, ReservedServerId = first.Id });

            RestServerBindingsSettings read = mapper.ToRestServerBindingsSettings(config, channel.Id);
            Assert.Equal(second.Id, read.OwnerServerId);
            Assert.Equal(first.Id, read.ReservedServerId);
            Assert.Equal(first.Id, config.ChannelsBindings[channel.Id].PreviousServerId);
        }

        [Fact]
        public void ChannelReservedOnItsOwnServerIsRefused()
        {
            var config = ConfigWithChannel(out SecChannel channel, out SecServer first, out _);

            Assert.Throws<RestParsingException>(() => new ChannelServerBindingsMapper().ModifyConfig(config, channel.Id,
                new RestServerBindingsSettings { ReservedServerId = first.Id }));
        }

        [Fact]
        public void ChannelBoundToAServerTheConfigLacksIsRefused()
        {
            var config = ConfigWithChannel(out SecChannel channel, out _, out _);

            Assert.Throws<RestParsingException>(() => new ChannelServerBindingsMapper().ModifyConfig(config, channel.Id,
                new RestServerBindingsSettings { OwnerServerId = Guid.NewGuid() }));
        }

        [Fact]
        public void RemovedCamerasTakeTheUsersLeftWithoutCamerasAlong()
        {
            var config = ConfigWithChannel(out SecChannel gate, out SecServer first, out _);
            var hall = new SecChannel { Name = "hall" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, hall);
            config.BindChannelToServer(hall.Id, first.Id);

            var rootGroup = new UserGroup { Name = "Admins", IsAdmin = true };
            var gateGuards = new UserGroup { Name = "Gate guards" };
            var hallGuards = new UserGroup { Name = "Hall guards" };
            foreach (var group in new[] { rootGroup, gateGuards, hallGuards })
                config.AddUserGroup(group);
            // Gate guards see only the gate, hall guards only the hall.
            foreach (var forbidden in new[] { (gate.Id, hallGuards), (hall.Id, gateGuards) })
            {
                config.ChannelsBindings[forbidden.Item1].ForbidRealTimeForGroup(forbidden.Item2);
                config.ChannelsBindings[forbidden.Item1].ForbidArchiveForGroup(forbidden.Item2);
                config.ChannelsBindings[forbidden.Item1].ForbidConfigureForGroup(forbidden.Item2);
            }
            config.AddUser(new User { Name = "root", Group = rootGroup });
            config.AddUser(new User { Name = "ivan", Group = gateGuards });
            config.AddUser(new User { Name = "petr", Group = hallGuards });
            Guid unknown = Guid.NewGuid();

            var answer = (RemovedUsersAndCamerasDto)new RemoveCamerasAndUsersResource().Post(config,
                JsonConvert.SerializeObject(new { CamerasIds = new[] { gate.Id, unknown } }));

            Assert.Equal(new[] { gate.Id }, answer.RemovedCameras);
            Assert.Equal(new[] { unknown }, answer.NotFoundCameras);
            Assert.Equal(new[] { "ivan" }, answer.RemovedUserNames);
            Assert.False(config.ChannelsConfig.HasSecChannel(gate.Id));
            Assert.False(config.ChannelsBindings.ContainsKey(gate.Id));
            Assert.Equal(new[] { "Admins", "Hall guards" }, config.UserGroups.Select(g => g.Name).OrderBy(n => n));
            Assert.Equal(new[] { "petr", "root" }, config.Users.Select(u => u.Name).OrderBy(n => n));
        }
    }
}
