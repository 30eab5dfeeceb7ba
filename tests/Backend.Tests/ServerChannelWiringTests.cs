using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The camera service of a server channel: the plug-in host asks the channel's registered device type to build
    // it from the channel's connection and stream parameters.
    public class ServerChannelWiringTests
    {
        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        [Fact]
        public void ChannelsCameraServiceIsBuiltByItsDeviceTypeFromTheChannelsParameters()
        {
            var host = new ServerPluginHost(null);
            var camera = new Camera();
            ConnectionParameters given = null;
            SubStreamParameters[] givenStreams = null;
            var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
            devType.GetCameraService = (conParams, subParams) => { given = conParams; givenStreams = subParams; return camera; };
            host.RegisterDevType(devType);

            var main = new SubStreamParameters(StreamTypes.Main);
            var alt = new SubStreamParameters(StreamTypes.Extra);
            var channel = new SecChannel
            {
                DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1", ChannelNum = 2, Login = "admin", Password = "pw",
                IsSoundOn = true, MainStreamSettings = main, AlternativeStreamSettings = alt
            };

            Assert.Same(camera, host.ConstructCameraService(channel));
            Assert.Equal(channel.Id, given.Id);
            Assert.Equal("127.0.0.1", given.Address);
            Assert.Equal(2, given.ChannelNum);
            Assert.Equal("admin", given.Login);
            Assert.True(given.IsSoundOn);
            // Without the alternative stream in use only the main stream is asked for.
            Assert.Equal(new[] { main }, givenStreams);

            channel.UseAlternativeStream = true;
            host.ConstructCameraService(channel);
            Assert.Equal(new[] { main, alt }, givenStreams);
        }

        [Fact]
        public void ChannelOfAnUnregisteredDeviceTypeGetsNoCameraService()
        {
            var host = new ServerPluginHost(null);
            var channel = new SecChannel { DevTypeId = Guid.NewGuid(), Ip = "127.0.0.1" };

            Assert.Throws<GardalorException>(() => host.ConstructCameraService(channel));
        }
    }
}
