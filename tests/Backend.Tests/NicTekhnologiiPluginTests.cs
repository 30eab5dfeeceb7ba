using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The NIC-Tekhnologii panoramic plug-in (PanoramicCameraPlugin) loaded by the server's plug-in host: its two
    // models, the 2Mp one's streams (PanoramicStreamProvider = PanoramicAreaStreamProvider, the sensors on
    // OnvifLiveStream), and a channel of the 8Mp model streaming through AvStreamSource from DevicePluginChannelTests'
    // RTSP camera on 127.0.0.1 (its 554 mapped to the stand-in's port).
    [Collection("LogFacade.LogManager")]
    public class NicTekhnologiiPluginTests
    {
        private static readonly Guid Panoramic8Mp = new Guid("0B71FF59-3B04-45D3-AB41-AE255CE85CC0");

        private static readonly Guid Panoramic2Mp = new Guid("B8D8876F-7E5D-4E36-BF57-071B2C57F65C");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersBothPanoramicModels()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("NIC-Tekhnologii 360+1° 8Mp, 12Mp", types[Panoramic8Mp].DevTypeBrandName + " " + types[Panoramic8Mp].DevTypeModelName);
            Assert.Equal("NIC-Tekhnologii 360+1° 2Mp, 4Mp, 5Mp", types[Panoramic2Mp].DevTypeBrandName + " " + types[Panoramic2Mp].DevTypeModelName);
            var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = Panoramic2Mp, Ip = "127.0.0.1" }.ExtractConnectionParameters();
            var one = (CameraService)types[Panoramic2Mp].GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) });
            Assert.Equal(typeof(PanoramicAreaStreamProvider), one.StreamProviderTypes[ChannelStreamTypes.Primary]);
            Assert.Equal(typeof(OnvifLiveStream), one.StreamProviderTypes[ChannelStreamTypes.IO]);
            Assert.Null(one.StreamProviderTypes[ChannelStreamTypes.ExtraStream]);
            var two = (CameraService)types[Panoramic2Mp].GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main), new SubStreamParameters(StreamTypes.Extra) });
            Assert.Equal(typeof(PanoramicAreaStreamProvider), two.StreamProviderTypes[ChannelStreamTypes.ExtraStream]);
        }

        // The 8Mp model's channel as the server starts it (SubStreamA): AvStreamSource asks /av0_1 for the main stream.
        [Fact]
        public void EightMegapixelChannelStreamsThroughAvStreamSource()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "panoramic", DevTypeId = Panoramic8Mp, Ip = "127.0.0.1", Login = "admin", Password = "admin",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<AvStreamSource>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests)
                    Assert.Contains("/av0_1 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }
    }
}
