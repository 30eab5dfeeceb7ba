using System;
using System.Linq;
using ConfigStorage.Rest;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.IpDevices;
using Xunit;

namespace Backend.Tests
{
    // Part videocaps31: the plug-ins name a media stream's video Primary/ExtraStream/Extra2Stream and its camera motion
    // detection MotionDetection (Beward, Surveon, ...); the readers of MediaStream_Capabilities.SupportedStreamTypes ask
    // the server channel's names SubStreamA/B/C and MdStream, which CameraService maps to the plug-ins' slots.
    [Collection("LogFacade.LogManager")]
    public class Videocaps31Tests
    {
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
