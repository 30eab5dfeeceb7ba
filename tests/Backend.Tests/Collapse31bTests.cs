using System;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part collapse31b, session 31): the GNS C series (006 GnsPlugin.cs, HardDiskUsageScanSupport) and the
    // OMNY NVR (006 MacroscopPlugin22.cs, StoragingToLocalDevice) name no archive playback and build no archive provider;
    // the configuration's REST archive settings (078 ArchiveSettingsModifier over ArchiveSupportChecker, the server's
    // plug-in host) refuse a device archive on them and take it on the types that play one back (GNS A series, OMNY BASE).
    [Collection("LogFacade.LogManager")]
    public class Collapse31bTests
    {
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
    }
}
