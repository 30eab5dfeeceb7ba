using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Wision plug-in (WisionPlugin) and the Fazera plug-in, loaded by the server's plug-in host, and a channel of the
    // Wision type streaming from a stand-in camera on 127.0.0.1 (TrendNetPluginTests' multipart camera).
    [Collection("LogFacade.LogManager")]
    public class WisionPluginTests
    {
        private static readonly Guid WisionType = new Guid("C9854600-3F4E-489D-8E3F-3CD1E75A73E1");

        [Fact]
        public void ServersPluginHostRegistersTheTypesOfThePlugins()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var expected = new Dictionary<Guid, string>
            {
                { WisionType, "Wision WS-A5P201" },
                { new Guid("F52C5134-78CB-401C-A0DF-9C2723C5A38E"), "Fazera zIPCam AIR(22-720, 30-1080)" },
            };
            foreach (var type in expected)
                Assert.Equal(type.Value, registry.DevTypes[type.Key].DevTypeBrandName + " " + registry.DevTypes[type.Key].DevTypeModelName);
        }

        // WisionPlugin: the server's main stream of a Wision channel is IpCamHttpStream, which asks for /ipcam/avc.cgi on
        // the channel's address and hands each H.264 part of the camera's multipart reply (the parts whose type says
        // image) to the server's main stream.
        [Fact]
        public void WisionChannelStreamsTheCamerasAvcPartsFromIpcamAvcCgi()
        {
            var au = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            var requests = new List<string>();
            var camera = TrendNetPluginTests.Camera(requests, au, au);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = WisionType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Mpeg4 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<IpCamHttpStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.StartsWith("GET /ipcam/avc.cgi ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
