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
    // Devices (issues 24, 29-31), part devPlug26 (session 20): the Merit Lilin plug-in (006 AxisPlugin.cs) loaded by the
    // server's plug-in host, and its DALTENIA channel's MJPEG stream (HttpCameraStream3 on MjpegSubStreamBase6) made
    // through the registry as the server makes it, against Dev5moTests' web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug26Tests
    {
        private static readonly Guid Daltenia = new Guid(AxisPlugin.DalteniaDeviceTypeGuid);

        [Fact]
        public void ServersPluginHostRegistersTheDalteniaAndTheDhd()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Merit Lilin DALTENIA-xxxx", types[Daltenia].DevTypeBrandName + " " + types[Daltenia].DevTypeModelName);
            Assert.Equal("DHD-xxx", types[new Guid(AxisPlugin.DhdDeviceTypeGuid)].DevTypeModelName);
        }

        // The DALTENIA's MJPEG main stream asks the camera for /getimage and hands on the JPEG cut from FF D8 to FF D9.
        [Fact]
        public void DalteniaMjpegChannelStreamsTheJpegOfGetimage()
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => path == "/getimage" ? jpeg : new byte[0], requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "daltenia", DevTypeId = Daltenia, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<HttpCameraStream3>(driver);
                Gardalor.Frames.RawFrame frame;
                lock (frames) frame = frames[0].Frame;
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame);
                Assert.Equal(jpeg, frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /getimage ", requests.First(r => r.Contains("/getimage")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
