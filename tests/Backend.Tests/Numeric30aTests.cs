using System;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part numeric30a, session 30): the LTV plug-in (006 LtvCameraPlugin.cs) registers its L series with the
    // capabilities its first commit numbered 65541 (0x10005), named as SdpDevicePlugin.cs' comment fixes them: Video | Ptz |
    // ExternalNetworkPorts. The configuration's REST connection settings (078 RestConnectionSettingsApplier over
    // ArchiveSupportChecker, the server's plug-in host) then take a PTZ channel of that type (the numbered bits held no Ptz
    // and refused it).
    [Collection("LogFacade.LogManager")]
    public class Numeric30aTests
    {
        private static readonly Guid LSeries = new Guid("D2E39D86-E597-496F-A127-AB15D3CC91D0");

        [Fact]
        public void LtvLSeriesTakesPtzThroughTheRestConnectionSettings()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts,
                registry.DevTypes[LSeries].Capabilities);
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = "ltv", Ip = "127.0.0.1" };
            new RestConnectionSettingsApplier(new ArchiveSupportChecker(registry)).ModifySecChannel(channel,
                new RestConnectionSettings { ModelId = LSeries, Hostname = "127.0.0.1", PtzEnabled = true });
            Assert.Equal(LSeries, channel.DevTypeId);
            Assert.True(channel.IsPTZ);
        }
    }
}
