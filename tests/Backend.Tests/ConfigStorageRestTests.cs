using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using ConfigStorage.Rest;
using ConfigStorage.Rest.Configure.Objects;
using ConfigStorage.Rest.Configure.Objects.System;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Rest.Exceptions;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // The /configure REST objects of the config store, read from and changing the store's CommonConfig: the users under
    // the licence's left-out features (the storage registers DisabledFeaturesInfo with everything left out); a
    // channel's server bindings; the removal of cameras together with the users left without any camera; the archive
    // settings (078 ArchiveSettingsModifier over ArchiveSupportChecker, the server's plug-in host), the connection
    // settings, the device catalog and the motion settings, as the device types registered by the plug-ins allow them.
    // The GNS C series (006 GnsPlugin.cs, HardDiskUsageScanSupport) and the OMNY NVR (006 MacroscopPlugin22.cs,
    // StoragingToLocalDevice) name no archive playback and build no archive provider: a device archive is refused on
    // them and taken on the types that play one back (GNS A series, OMNY BASE). The types registered as 65541 (0x10005)
    // have Video | Ptz | ExternalNetworkPorts, so the connection settings keep a channel's PTZ on (as LtvPluginTests).
    // The plug-ins name a media stream's video Primary/ExtraStream/Extra2Stream and its camera motion detection
    // MotionDetection (Beward, Surveon, ...); the readers of MediaStream_Capabilities.SupportedStreamTypes ask the
    // server channel's names SubStreamA/B/C and MdStream, which CameraService maps to the plug-ins' slots.
    public class ConfigStorageRestTests
    {
        static readonly DisabledFeaturesInfoProvider NoLicence = new DisabledFeaturesInfoProvider(new DisabledFeaturesInfo(true, true));

        static CommonConfig Config(out User admin)
        {
            var config = new CommonConfig("system");
            admin = new User { Name = "admin", Group = new UserGroup { Name = "Admins", IsAdmin = true, CanConfigure = true } };
            config.AddUser(admin);
            return config;
        }

        [Fact]
        public void UsersListIsReadWithoutRestLicence()
        {
            var config = Config(out User admin);
            var resource = new UsersResource(Guid.Empty, new UserRestMapper());

            resource.CheckAccessForProductType(NoLicence, HttpRequestMethod.Get);
            var users = (List<RestUserDescription>)resource.Get(config);

            var user = Assert.Single(users);
            Assert.Equal(admin.Id, user.Id);
            Assert.Equal("admin", user.Login);
        }

        [Fact]
        public void SingleUserIsRefusedWithoutRestLicence()
        {
            var config = Config(out User admin);
            var resource = new UsersResource(admin.Id, new UserRestMapper());

            Assert.Throws<RestUnknownException>(() => resource.CheckAccessForProductType(NoLicence, HttpRequestMethod.Get));
        }

        [Fact]
        public void DeviceArchiveIsTakenOnlyByTheTypesThatPlayOneBack()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var modifier = new ArchiveSettingsModifier(new ArchiveSupportChecker(registry));
            Func<string, SecChannel> enable = id =>
            {
                var channel = new SecChannel { Id = Guid.NewGuid(), Name = "archive", Ip = "127.0.0.1", DevTypeId = new Guid(id) };
                modifier.ModifySecChannel(channel, new RestArchiveSettings { DeviceArchiveEnabled = true }, false);
                return channel;
            };

            Assert.True(enable(GnsPlugin.ASeriesModelGuid).IsUseDeviceArchive);
            Assert.True(enable(MacroscopPlugin22.BaseDeviceTypeGuid).IsUseDeviceArchive);
            foreach (var id in new[] { GnsPlugin.C1201LModelGuid, GnsPlugin.C3203LEModelGuid, MacroscopPlugin22.NvrDeviceTypeGuid })
                Assert.Throws<RestParsingException>(() => enable(id));
        }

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

        // A group put under its own subgroup is refused; it is not cut off from the tree in a loop.
        [Fact]
        public void GroupCannotBeMovedUnderItsOwnSubgroup()
        {
            var config = new CommonConfig("system");
            var hall = new SecObject { Id = Guid.NewGuid(), Name = "hall" };
            var door = new SecObject { Id = Guid.NewGuid(), Name = "door" };
            config.ChannelsConfig.AddSecObject(config.ChannelsConfig.RootSecObject, hall);
            config.ChannelsConfig.AddSecObject(hall, door);
            Assert.Throws<RestParsingException>(() => new SecObjectRestMapper(null).ModifyConfig(config,
                new ConfigStorage.Rest.Configure.Objects.Channels.RestSecObject { Id = hall.Id, ParentId = door.Id }));
            Assert.Same(hall, config.ChannelsConfig.GetSecObject(hall.Id));
        }

        [Theory]
        [InlineData("B8CEC2D6-CFEF-4D47-A2BF-24F2A96CAEDF")] // Siemens CCMS (SiemensCcmsPlugin)
        [InlineData("873865C4-7779-49C9-B74E-4777FA9F161E")] // BSP DA-FL-VF (MacroscopPlugin16)
        public void SiemensAndBspPtzTypesTakePtzThroughTheRestConnectionSettings(string typeId)
        {
            var type = new Guid(typeId);
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts,
                registry.DevTypes[type].Capabilities);
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = "ptz", Ip = "127.0.0.1" };
            new RestConnectionSettingsApplier(new ArchiveSupportChecker(registry)).ModifySecChannel(channel,
                new RestConnectionSettings { ModelId = type, Hostname = "127.0.0.1", PtzEnabled = true });
            Assert.Equal(type, channel.DevTypeId);
            Assert.True(channel.IsPTZ);
        }

        // ABUS TVIPXXXXX: JPEG_Mjpeg and Mpeg4, each Primary | ExtraStream | MdStream, no Extra2Stream.
        private static readonly Guid AbusTvip = new Guid("a93ba2f2-30f4-472b-9da2-93c4ad900eb8");

        // Surveon CAM-1320,3351,4311: Primary | ExtraStream | MotionDetection.
        private static readonly Guid SurveonCam = new Guid("0ceb58cb-93ce-4946-8364-28753c23ed9e");

        [Fact]
        public void StreamCatalogGivesTheAlternativeStreamsFormats()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var catalog = new VideoStreamCatalog(registry, new DevTypeLookup(registry));
            Assert.Equal(new[] { VideoStreamFormats.JPEG_Mjpeg, VideoStreamFormats.Mpeg4 },
                catalog.GetVideoStreamFormats(AbusTvip, StreamTypes.Extra).OrderBy(f => f).ToArray());
            Assert.Empty(catalog.GetVideoStreamFormats(AbusTvip, StreamTypes.Extra2));
        }

        [Fact]
        public void RestDeviceCatalogAnswersTheAlternativeStream()
        {
            var model = new DeviceManufacturerFactory(new ArchiveSupportChecker(PluginFactory.GetDeviceRegistry()))
                .GetDeviceManufacturers().SelectMany(m => m.DeviceModels).Single(d => d.Id == AbusTvip);
            Assert.True(model.AltStreamSupported);
            Assert.False(model.SecondAltStreamSupported);
            Assert.Contains(VideoStreamFormats.Mpeg4, model.MainVideoStreamFormatsSupported);
            Assert.Contains(VideoStreamFormats.Mpeg4, model.AltVideoStreamFormatsSupported);
        }

        [Fact]
        public void RestMotionSettingsTakeTheCameraDetectorOfAMotionDetectionType()
        {
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = "md", Ip = "127.0.0.1", DevTypeId = SurveonCam };
            new MotionDetectorSettingsMapper().ModifySecChannel(channel, new RestMotionDetectorSettings { BuildInCameraDetectorEnabled = true });
            Assert.True(channel.IsCamMDEnabled);
        }
    }
}
