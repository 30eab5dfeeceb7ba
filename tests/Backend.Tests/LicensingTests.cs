using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Xunit;

namespace Backend.Tests
{
    // What the licence allows: with no key (the HASP stand-in gives no licence values) none of the server's
    // channels is allowed and a configuration using the server raises licence errors; a key allowing one camera
    // and one server allows the same configuration.
    public class LicensingTests
    {
        [Fact]
        public void NoLicenceAllowsNoChannel()
        {
            var config = new CommonConfig("system");
            var server = new SecServer { Id = Guid.NewGuid(), Name = "server" };
            config.AddServer(server);
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = "cam" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id };

            var noKey = new LicParams(new List<int>(HaspValidator.EnumerateNumbers()));
            Assert.Equal(new[] { channel.Id }, LicenseCheckHelper.GetExcessChannels(noKey, config, server.Id).Keys);
            Assert.Equal(2, LicenseCheckHelper.GetLicErrorsForServer(noKey, config, server.Id).Count);
            Assert.Equal(ProductEditions.None, LicenseCheckHelper.DetermineProductEdition(noKey));

            var oneCamera = new LicParams(new[] { 1, 1, 0 });
            Assert.Empty(LicenseCheckHelper.GetExcessChannels(oneCamera, config, server.Id));
            Assert.Empty(LicenseCheckHelper.GetLicErrorsForServer(oneCamera, config, server.Id));
        }
    }
}
