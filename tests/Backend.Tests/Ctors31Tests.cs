using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Review (issues 29-31), part ctors31 (session 31): archive drivers the camera service could not make. A channel of
    // each type below made through the server's registry; its camera service (003 CameraStreamProvider) makes the
    // driver of the archive slot the server starts (PrimaryArchive, the one ArchiveMask hands the archive controller's
    // play parameters), as the driver's (ConnectionParameters, ArchiveSubStreamParameters) constructor asks.
    [Collection("LogFacade.LogManager")]
    public class Ctors31Tests
    {
        private static CameraStreamBase MakeArchiveDriver(string devTypeId)
        {
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(devTypeId), Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            return service.CreateStream(service.StreamClasses[ChannelStreamTypes.PrimaryArchive], ChannelStreamTypes.PrimaryArchive);
        }

        // The first commit's archive slot (Samsung "Archive", Vivotek "Primary_Archive_Playback") had been renamed to
        // MainArchiveStream, which is no archive slot: the archive was never made.
        [Fact]
        public void SamsungWiseNetAndVivotekMakeTheirArchiveDriverOnTheArchiveSlot()
        {
            Assert.IsType<ArchivePlaybackStream2>(MakeArchiveDriver("252A3565-6406-47CF-A640-E80F1BE79938"));
            Assert.IsType<VivotekArchiveStream>(MakeArchiveDriver("48B914FC-5EAE-4904-818B-6DC20906979A"));
        }

        // OMNY's archive (with its ArchiveFragmentProvider7 fragments) is Gardalor.IpDevices.ArchivePlaybackStream3, not
        // the global live HTTP class of that name that the plug-in's bare name resolved to.
        [Fact]
        public void OmnyMakesTheFragmentArchiveDriverOnTheArchiveSlot()
        {
            Assert.IsType<Gardalor.IpDevices.ArchivePlaybackStream3>(MakeArchiveDriver("94575DB0-19EE-468B-B2D0-7CCE6B8988B9"));
        }
    }
}
