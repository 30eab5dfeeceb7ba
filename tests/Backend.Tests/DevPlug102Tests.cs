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
    // Issues 24, 29-31 (part gns24, session 24): the J2000 plug-in (MacroscopPlugin26) and the GNS plug-in (GnsPlugin)
    // loaded by the server's plug-in host; channels made through the registry as the server makes them: the J2000
    // (B,C,PW) type's stream (RtspPortResolver2, on the built RtspFrameProvider) against Dev5moTests' web camera and
    // DevicePluginChannelTests' RTSP camera on 127.0.0.1, the GNS C1201L type's main stream (the VDG HTTP stream
    // VideoFormatStreamProvider) against the web camera; the C series' finder and keyed verificators on a reply.
    [Collection("LogFacade.LogManager")]
    public class DevPlug102Tests
    {
        private static readonly Guid BcPw = new Guid("9046D056-7913-4EDF-8C13-BD158FB036B0");
        private static readonly Guid C1201L = new Guid("DA10F5BC-91C7-43D8-AE6D-2771B75BA9F3");

        // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
        private static readonly byte[] Picture = { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";

        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // The host registers the six J2000 types; a (B,C,PW) channel asks the camera's web port for its RTSP port
        // (deviceportparam.asp), then plays /snl/live/1/1 there and hands on its MJPEG picture.
        [Fact]
        public void J2000BcPwChannelPlaysTheSnlLiveStreamOnTheRtspPortTheCameraNames()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(6, registry.DevTypes.Values.Count(t => t.DevTypeBrandName == "J2000ip"));
            Assert.Equal("(B,C,PW)-xxx", registry.DevTypes[BcPw].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, Picture, rtspRequests);
            var web = Dev5moTests.HttpCamera(path => "<script>\r\nform1.RtsPort.value = " + ((IPEndPoint)rtsp.LocalEndpoint).Port + ";\r\n</script>\r\n", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "j2000", DevTypeId = BcPw, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspPortResolver2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /asppage/english/deviceportparam.asp?ret=1 ", webRequests[0]);
                lock (rtspRequests) Assert.Contains("/snl/live/1/1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The host registers the four GNS types; a C1201L channel's H.264 main stream reads the camera's
        // /GetStream.cgi?Video=0 and hands on the video packet as an H.264 key frame.
        [Fact]
        public void GnsC1201LChannelStreamsTheCamerasVdgStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "A series", "B series", "C1201L", "C3203LE" },
                registry.DevTypes.Values.Where(t => t.DevTypeBrandName == "GNS").Select(t => t.DevTypeModelName).OrderBy(n => n).ToArray());

            var requests = new List<string>();
            var packet = new byte[20 + AnnexB.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = 1;
            packet[12] = (byte)((AnnexB.Length & 0x7F) << 1);
            AnnexB.CopyTo(packet, 20);
            var camera = Dev5moTests.HttpCamera(path => packet, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "gns", DevTypeId = C1201L, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<VideoFormatStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The C1201L and C3203LE kits share the C-series finder, which keeps a reply's text under the key their keyed
        // verificators read: a C3203LE reply is claimed by the C3203LE's verificator and passed over by the C1201L's.
        [Fact]
        public void GnsCSeriesReplyIsClaimedOnlyByTheKitOfTheModelItNames()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var c1201L = types[C1201L].GetDiscoveryKit().Tools[0];
            var c3203Le = types[new Guid("8B9181F8-F395-468A-B363-3DB9483D0C2B")].GetDiscoveryKit().Tools[0];
            var finder = Assert.IsType<MideDor.DevCon.GNS.Discovery.GnsDeviceFinder>(c1201L.Key);
            var parse = finder.GetType().GetMethod("ParseResponse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var reply = new object[] { new IPEndPoint(IPAddress.Loopback, 30003), System.Text.Encoding.ASCII.GetBytes("name=GNS-C3203LE;ver=2.1") };
            var device = (Gardalor.IpDevices.Discovery.DeviceInformation)parse.Invoke(finder, reply);

            Assert.Equal("GNS", device.BrandName);
            Assert.Equal(Gardalor.IpDevices.Discovery.VerificationType.Skip, c1201L.Value.IdentifyDevice(device));
            Assert.Equal(Gardalor.IpDevices.Discovery.VerificationType.Allowed, c3203Le.Value.IdentifyDevice(device));
            Assert.Null(parse.Invoke(finder, new object[] { reply[0], System.Text.Encoding.ASCII.GetBytes("GNS-B12") }));
        }
    }
}
