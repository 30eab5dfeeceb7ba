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
    // The TecSec plug-in (TecSecPlugin.2.cs) loaded by the server's plug-in host under its own id, and its xx-E3 channel,
    // made through the registry as the server makes it, against a stand-in board on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class TecSecPluginTests
    {
        // The TecSec plug-in (TecSecPlugin.2.cs) loads under a plug-in id of its own beside the built Uniview plug-in,
        // whose id its file carried (1BF6D3DF); its xx-E3 channel in the type's MJPEG format plays the board's /jpeg
        // through the Dynacolor driver it names, its H4/H5 type is the Uniview registrar's.
        [Fact]
        public void TecSecPluginLoadsBesideUniviewAndItsE3ChannelPlaysTheJpegPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<TecSecPlugin>(Assert.Single(registry.Plugins, p => p.Id == new Guid("C7F09678-1897-4D3B-80FD-34F245593159")));
            Assert.IsType<UniviewPlugin>(Assert.Single(registry.Plugins, p => p.Id == new Guid("1BF6D3DF-AF14-49B7-BC3A-311F65CC7561")));
            var e3 = new Guid("72B9FAE3-8B59-4057-A261-98E5A325C5F8");
            Assert.Equal("TecSec xx-E3", registry.DevTypes[e3].DevTypeBrandName + " " + registry.DevTypes[e3].DevTypeModelName);
            var h4h5 = new Guid("7EEDBCE3-108D-4FDF-92E6-E3468BBF23DF");
            Assert.Equal("TecSec xx-H4, xx-H5", registry.DevTypes[h4h5].DevTypeBrandName + " " + registry.DevTypes[h4h5].DevTypeModelName);

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n", new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "tecsec-e3", DevTypeId = e3, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<DynacolorMotionDetectionStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/jpeg ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
