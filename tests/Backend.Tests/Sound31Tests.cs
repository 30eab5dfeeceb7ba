using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;
using Xunit;

namespace Backend.Tests
{
    // Part sound31: a channel's live sound. The server's channel manager (RealTimeChannelManager.InitOneChannel) wires a
    // channel's sound only when the type's media stream supports SoundMainStream; the plug-ins name the main stream's
    // sound PrimarySecondary (the map CameraService starts it through), a few fill the map under SoundMainStream itself.
    // A sound channel of either kind of built type runs the plug-in's sound driver once the channel manager starts it.
    [Collection("Environment.ExitCode")]
    public class Sound31Tests
    {
        [Theory]
        [InlineData("ACTi", "Axxx, Cxxx, Kxxx, Txxx", VideoStreamFormats.H264Rtsp, ChannelStreamTypes.PrimarySecondary)]
        [InlineData("VIVOTEK", "IZ-7151", VideoStreamFormats.Mpeg4, ChannelStreamTypes.SoundMainStream)]
        public void SoundChannelOfABuiltTypeRunsThePluginsSoundDriver(string brand, string model, VideoStreamFormats format, ChannelStreamTypes pluginSoundStream)
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            RealTimeChannelManager channels = null;
            SecChannel channel = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var registry = PluginFactory.GetDeviceRegistry();
                var devType = registry.DevTypes.Values.Single(t => t.DevTypeBrandName == brand && t.DevTypeModelName == model);
                channel = new SecChannel
                {
                    Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", IsSoundOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
                };
                var common = run.Services.Resolve<ICommonConfigController>().GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                channels = (RealTimeChannelManager)run.Services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                channels.StartRtChannel(channel.Id);

                var cameraService = Assert.IsAssignableFrom<CameraStreamProvider>(channels.GetRealTimeCameraChannel(channel.Id).CameraService);
                var soundDriver = cameraService.GetStream(pluginSoundStream);
                Assert.NotNull(soundDriver);
                Assert.Equal(cameraService.StreamClasses[pluginSoundStream], soundDriver.GetType());
            }
            finally
            {
                if (channels != null && channel != null)
                    channels.RemoveRtChannel(channel.Id);
                if (channel != null)
                    run.Services.Resolve<ICommonConfigController>().GetCommonConfig().ChannelsConfig.RemoveSecChannel(channel.Id);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
