using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
    // The Zavio plug-in (MacroscopPlugin23) loaded by the server's plug-in host; an F3110 channel made through the
    // registry as the server makes it, and a camera service given the driver as the plug-in maps it: the H.264 main
    // stream (RtspFrameProvider3, which uses RtspUrlBuilder) streaming from stand-ins on 127.0.0.1 (a web page with the RTSP
    // port, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class ZavioPluginTests
    {
        private static readonly Guid F3110 = new Guid("0D00FC2D-D9BF-40EB-992E-78934B7E6411");

        [Fact]
        public void ServersPluginHostRegistersTheZavioTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Zavio F3110", types[F3110].DevTypeBrandName + " " + types[F3110].DevTypeModelName);
            Assert.Equal(new[] { "F7210", "Bxxxx, Dxxxx, Fxxxx", "F1100", "P5110, P5115, P5210" }, new[] { "0840BC58-C8F2-4ECC-AECF-71CD292075CF",
                "043E8E6C-01BC-4174-A04A-BDDE7C7BD856", "DE341624-3A81-4C5F-BAF7-789FE6550014", "ADE3A546-1B1C-42B5-8419-453E5EADC952" }
                .Select(id => types[new Guid(id)].DevTypeModelName));
        }

        // F3110 with an H.264 main stream: RtspFrameProvider3 reads the camera's RTSP parameters, then plays the codec's path
        // on the port they give.
        [Fact]
        public void F3110ChannelStreamsTheKeyFrameFromTheCamerasRtspPort()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var annexB = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            var units = new[] { annexB.Skip(4).Take(21), annexB.Skip(29).Take(4), annexB.Skip(36) }.Select(u => u.ToArray());
            var keyFrame = new byte[] { 0x78 }.Concat(units.SelectMany(u => new[] { (byte)(u.Length >> 8), (byte)u.Length }.Concat(u))).ToArray();
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, keyFrame, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/operator/param?action=list&group=General.Network.RTSP", "root.General.Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" },
            }, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = F3110, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                Assert.IsType<RtspFrameProvider3>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
            lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/video\.h264 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        internal static ConnectionParameters Camera(int port)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // RtspFrameProvider3, mapped to the channel's video as the Zavio plug-in (MacroscopPlugin23.cs) maps it: before
        // connecting it reads the camera's RTSP parameters; a page with the port and no media path gives the codec's path.
        [Fact]
        public void RtspFrameProvider3StreamsTheCodecsPathOnThePortTheCamerasRtspParametersGive()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var annexB = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            var units = new[] { annexB.Skip(4).Take(21), annexB.Skip(29).Take(4), annexB.Skip(36) }.Select(u => u.ToArray());
            var keyFrame = new byte[] { 0x78 }.Concat(units.SelectMany(u => new[] { (byte)(u.Length >> 8), (byte)u.Length }.Concat(u))).ToArray();
            const string page = "/cgi-bin/operator/param?action=list&group=General.Network.RTSP";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, keyFrame, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { page, "root.General.Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" },
            }, webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                PluginFactory.GetDeviceRegistry(); // the plug-in host the streams take their memory from
                var service = new CameraService(Camera(((IPEndPoint)web.LocalEndpoint).Port),
                    new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = typeof(RtspFrameProvider3);
                var frames = new List<NewRawFrameEventArgs>();
                service.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                service.StartStream(ChannelStreamTypes.Primary);
                var driver = service.GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspFrameProvider3>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(service.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests) Assert.Equal("GET " + page, webRequests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/video\.h264 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
