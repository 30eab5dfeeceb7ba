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
    // The TVT plug-in (MacroscopPlugin13) loaded by the server's plug-in
    // host: its TD-2304SS-C lists the LTV recorder's data port; its TD-9322's MJPEG channel (Mpeg4StreamHandler, = the
    // built MjpegStream6) streams the pictures of the page its address names from a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class TvtPluginTests
    {
        [Fact]
        public void TvtTd9322ChannelStreamsThePicturesOfItsAddressesPage()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var td2304 = registry.DevTypes[new Guid(MacroscopPlugin13.Td2304TypeGuid)];
            Assert.Equal("TVT TD-2304SS-C", td2304.DevTypeBrandName + " " + td2304.DevTypeModelName);
            Assert.Equal(9008, td2304.ExternalNetworkPortDescriptors.Single().PortKey);
            var requests = new List<string>();
            var camera = StandInCameras.MjpegCamera(new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "tvt", DevTypeId = new Guid(MacroscopPlugin13.Td9322TypeGuid),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port + "/video.cgi", Login = "admin", Password = "admin",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.Primary);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegStream6>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
            lock (requests) Assert.StartsWith("GET /video.cgi ", requests[0]);
        }
    }
}
