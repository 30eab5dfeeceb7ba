using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Sarmatt plug-in (MacroscopPlugin27.cs, the same VDG make as ViDigi) loaded by the server's plug-in host: a
    // channel made through the registry as the server makes it streams the VDG pictures of a stand-in web camera on
    // 127.0.0.1 (ViDigiPluginTests' VDG packets).
    [Collection("LogFacade.LogManager")]
    public class SarmattPluginTests
    {
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 0xFF, 0xD9 };

        // The Sarmatt plug-in (MacroscopPlugin27.cs, the same VDG make) registers its type; an MJPEG channel's main stream
        // (MjpegStreamCamera) reads the camera's /GetStream.cgi?Video=0 and hands on the picture packet (channel 4).
        [Fact]
        public void SarmattMjpegChannelStreamsTheCamerasVdgPictures()
        {
            var type = new Guid("84491DA3-F6CA-43F5-AD74-EEEB2D9C5888");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Sarmatt SR-(IN25xxx,IC20,ID20Vxxx)", registry.DevTypes[type].DevTypeBrandName + " " + registry.DevTypes[type].DevTypeModelName);

            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => ViDigiPluginTests.VdgPacket(4, Jpeg), requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "sarmatt", DevTypeId = type, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegStreamCamera>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0].Frame;
                var data = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(first).UndecodedRefData;
                Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
