using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Satvision SVI plug-in (006 MacroscopPlugin19.cs) loaded by the server's plug-in host: a channel made through the
    // registry as the server makes it streams its main stream (RtspStreamSource4) from DevicePluginChannelTests' RTSP
    // camera on 127.0.0.1 (its 554 mapped to the stand-in's port).
    [Collection("LogFacade.LogManager")]
    public class SatvisionPluginTests
    {
        private static readonly Guid Svi = new Guid(MacroscopPlugin19.DeviceTypeGuidText);

        // The SVI type lists the LTV data port beside the HTTP port and registers JPEG 2000 (which 003's RTSP client has
        // no SDP parser for); an H.264 channel's main stream is its camera's /profile1 on the fixed 554, the key frame
        // under the server's main stream.
        [Fact]
        public void SviChannelStreamsItsMainProfile()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[Svi];
            Assert.Equal("Satvision SVI series", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Equal(new[] { 80, 9008 }, type.ExternalNetworkPortDescriptors.Select(port => port.PortKey));
            Assert.Equal(VideoStreamFormats.Jpeg2000, Assert.Single(PluginFactory.GetDeviceRegistry().RtfrReferences[Svi].Keys));
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            byte[] stapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "svi", DevTypeId = Svi, Ip = "127.0.0.1", Login = "admin", Password = "123456",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                Assert.IsType<RtspStreamSource4>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/profile1 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }
    }
}
