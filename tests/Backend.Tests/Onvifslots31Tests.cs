using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Review (issues 29-31), part onvifslots31 (session 31): the ONVIF camera's sound and metadata slots. A channel of the
    // ONVIF plug-in's type (OnvifPlugin.cs, main and alternative stream) made through the server's registry; its camera
    // service (006 OnvifFrameProvider) makes the slot's driver as the slot's start does (CreateStream of the registered
    // class). OnvifStreamConnection takes (ConnectionParameters, SubStreamParameters[], bool) only: the base's
    // (ConnectionParameters, SubStreamParameters[]) made MissingMethodException on these slots.
    [Collection("LogFacade.LogManager")]
    public class Onvifslots31Tests
    {
        [Fact]
        public void OnvifSoundAndMotionSlotsMakeTheStreamConnection()
        {
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("D25F9C3D-FF11-4EA3-9049-532B0F4757AB"), Ip = "127.0.0.1",
                Login = "admin", Password = "secret", UseAlternativeStream = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Alternative) { StreamFormat = VideoStreamFormats.H264 }
            });
            foreach (var slot in new[] { ChannelStreamTypes.PrimarySecondary, ChannelStreamTypes.ExtraArchiveStream, ChannelStreamTypes.MdStream, ChannelStreamTypes.Event })
            {
                var driver = service.CreateStream(service.StreamClasses[slot], slot);
                Assert.Equal("OnvifStreamConnection", driver.GetType().Name);
                Assert.True((driver.StreamTypes & slot) != 0, slot.ToString());
            }
        }
    }
}
