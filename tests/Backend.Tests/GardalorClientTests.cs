using System;
using System.Collections.Generic;
using System.Reflection;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.GardalorClient;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // 110's client (a WPF program: App is never made here): its module's registrations as App starts it
    // (AppContainer.BuildContainer runs CameraServiceFactory.RunService with the ClientConstructor), and the rules of
    // its live channels' controller over a configuration the client's holder keeps.
    [Collection("Environment.ExitCode")]
    public class GardalorClientTests
    {
        [Fact]
        public void TheClientsModuleGivesWhatItsConstructorResolves()
        {
            var constructor = new ClientConstructor();
            var run = CameraServiceFactory.RunService<GardalorClientModule>(constructor, new CommandLineOptions(new string[0], false));
            try
            {
                run.Start();
                // The holder of the common configuration is the one the configuration's readers get, and the live
                // channels' controller reads the configuration through it.
                Assert.IsType<ClientConfigHolder>(constructor.CommonConfigController);
                Assert.IsType<ClientRealTimeCameraChannelsController>(constructor.RtChannelsController);
                var reader = run.Services.Resolve<ICommonConfigReader>();
                Assert.Same(constructor.CommonConfigController, reader);
                Assert.Same(constructor.CommonConfigController, run.Services.Resolve<ICommonConfigController>());
                Assert.IsType<ClientRealTimeCameraChannelsController>(run.Services.Resolve<IRtChannelsProvider>());
                Assert.IsType<SingleServerConfigReader>(run.Services.Resolve<ISingleServerConfigReader>());
                Assert.IsType<PlatformService>(run.Services.Resolve<Gardalor.PlaceToRun.PlatformService.IPlatformService>());
                Assert.NotNull(run.Services.Resolve<Gardalor.GUI.IClientConfigRootPathProvider>());
                Assert.NotNull(run.Services.Resolve<IChannelsConfigReader>());
                Assert.NotNull(run.Services.Resolve<IMultiServerConfigReader>());
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // A channel is made from the configuration on first use: for an operator whose group may not take the main
        // stream, with the channel's sound and camera motion detection off, its main video, both sound streams and
        // the camera's motion detection are barred; the sound-only stream always is. Stop removes the channel.
        [Fact]
        public void TheControllerMakesChannelsFromTheConfigurationWithTheUsersAndChannelsBars()
        {
            var config = new CommonConfig("system");
            var server = new SecServer { Name = "holder" };
            config.AddServer(server);
            var channel = new SecChannel { Name = "proxied", IsProxyEnabled = true, IsSoundOn = false, IsCamMDEnabled = false };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id };
            var holder = new ClientConfigHolder();
            holder.SetCommonConfig(config);
            NetworkProtocolProvider.CurrentUser = new User { Name = "operator", PassHash = "x", Group = new UserGroup { Name = "Operators", CanReceiveMainStream = false } };
            var controller = new ClientRealTimeCameraChannelsController(holder);
            var events = new List<string>();
            controller.RtChannelAdded += id => events.Add("added");
            controller.RtChannelRemoved += id => events.Add("removed");
            controller.RtChannelStoped += id => events.Add("stopped");
            try
            {
                Assert.Null(controller.GetRealTimeCameraChannel(Guid.NewGuid()));
                var rtChannel = controller.GetRealTimeCameraChannel(channel.Id);
                Assert.Same(rtChannel, controller.GetRealTimeCameraChannel(channel.Id));
                Assert.Equal(new[] { "added" }, events);
                Assert.IsType<ProxyCameraServiceProvider>(rtChannel.CameraService);
                Assert.IsType<ProxyCommandProcessor>(rtChannel.CommandProcessor);

                var disabled = (ChannelStreamTypes)typeof(RealTimeCameraChannel)
                    .GetField("_disabledStreams", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rtChannel);
                var barred = ChannelStreamTypes.SubStreamA | ChannelStreamTypes.SoundMainStream | ChannelStreamTypes.SoundAltStream
                    | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDataOnly;
                Assert.Equal(barred, disabled);

                Assert.Throws<GardalorException>(() => controller.AddRtChannel(channel.Id));
                controller.StopRtChannel(channel.Id);
                Assert.Equal(new[] { "added", "removed", "stopped" }, events);
                Assert.False(controller.IsRealTimeCameraChannelExist(channel.Id));
                var error = Assert.Throws<GardalorException>(() => controller.StopRtChannel(channel.Id));
                Assert.IsType<GardalorException>(error.InnerException);
            }
            finally
            {
                controller.RemoveAllRtChannels();
                NetworkProtocolProvider.CurrentUser = null;
            }
        }
    }
}
