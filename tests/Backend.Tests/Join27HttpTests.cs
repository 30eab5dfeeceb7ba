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
    // Issues 29-31 (part http27, session 27): the Ganz plug-in's (006 IpDevicePlugin3.cs) RTSP drivers on their own
    // first-commit bases and the Ganz RTSP client layer (RtspTcpSession.2.cs = GanzRtspTcpSession and its clients), as
    // the server's plug-in host registers them, each asking a stand-in web camera (127.0.0.1) its RTSP port and then
    // playing a stand-in RTSP camera there.
    [Collection("LogFacade.LogManager")]
    public class Join27HttpTests
    {
        private const string Service = "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service";

        private static string Sdp(string media, string fmtp)
        {
            return "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 " + media + "/90000\r\na=fmtp:96 " + fmtp + "\r\na=control:trackID=1\r\n";
        }

        // Plays the channel's main stream and hands back the first frame and the RTSP requests.
        private static object FirstFrame(string devType, VideoStreamFormats format, string sdp, byte[] payload,
            Func<int, Dictionary<string, string>> pages, Type driverType, List<string> rtspRequests)
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, payload, rtspRequests);
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages(((IPEndPoint)rtsp.LocalEndpoint).Port), webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ganz", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType(driverType, driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                        return frames[0].Frame;
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // Cxm H.264: CxmFormat3Driver on ExtPanasonicHTTPStreamChannel reads the RTSP port off the camera's network
        // service page and plays /gnz_media/main through RtspProcHTTPChannel, the SDP's parameter sets first.
        [Fact]
        public void CxmH264ChannelPlaysTheMainMediaOnTheRtspPortTheCameraGives()
        {
            var requests = new List<string>();
            var frame = FirstFrame(IpDevicePlugin3.CxmGuid, VideoStreamFormats.H264,
                Sdp("H264", "packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA=="),
                new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 },
                port => new Dictionary<string, string> { { Service, "rtspport=" + port + "\r\n" } },
                typeof(CxmFormat3Driver), requests);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame);
            lock (requests)
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/gnz_media/main RTSP/1\.0\r\n(.*\r\n)*Authorization: Basic YWRtaW46c2VjcmV0\r\n",
                    requests.First());
        }

        // Cxm MJPEG: GnzStreamProvider on GnzBaseProvider plays /gnz_media/second only when the camera's stream 1 is
        // MJPEG, through RtspProcHTTPSingleStreamChannel; the JPEG in the RTP payload is the frame.
        [Fact]
        public void CxmMjpegChannelPlaysTheSecondMediaThroughTheSingleStreamChannel()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 };
            var frame = FirstFrame(IpDevicePlugin3.CxmGuid, VideoStreamFormats.MJPEG, Sdp("JPEG", "x=1"), jpeg,
                port => new Dictionary<string, string>
                {
                    { "/cgi-bin/action.fcgi?gnz_api=get_setup.video.codec", "codec1=mjpeg\r\n" },
                    { Service, "rtspport=" + port + "\r\n" }
                },
                typeof(GnzStreamProvider), requests);
            var bytes = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame).UndecodedRefData;
            Assert.Equal(jpeg, bytes.Buffer.Skip(bytes.Offset).Take(bytes.Length));
            lock (requests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:", requests.First());
            lock (requests)
                Assert.Contains("/gnz_media/second RTSP/1.0", requests.First());
        }

        // ZN-NH MPEG-4: Mpeg4CameraProvider on RtspAudioFrameProvider plays the path the camera's param.fcgi gives
        // through RtspConfiguredVideoClient; the SDP's config (VOS, VO, VOL) opens the stream, the VOP is an I frame.
        [Fact]
        public void NhMpeg4ChannelPlaysTheCamerasStreamWithTheSdpsConfiguration()
        {
            const string param = "/nvc-cgi/admin/param.fcgi?action=list&group=";
            var requests = new List<string>();
            var frame = FirstFrame(IpDevicePlugin3.NhYCsD100veGuid, VideoStreamFormats.MPEG4,
                Sdp("MP4V-ES", "profile-level-id=1;config=000001B001000001B509000001200086C4"),
                new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 },
                port => new Dictionary<string, string>
                {
                    { param + "Network.real.rtspport", "Network.real.rtspport=" + port + "\r\n" },
                    { param + "VideoCodec.Ch0.St0.standard", "VideoCodec.Ch0.St0.standard=mpeg4\r\n" },
                    { param + "VideoCodec.Ch0.St1.standard", "VideoCodec.Ch0.St1.standard=h264\r\n" },
                    { param + "Server.RTSP.S0.Unicast.RTP0.url", "Server.RTSP.S0.Unicast.RTP0.url=rtsp://127.0.0.1:" + port + "/mpeg4/media\r\n" }
                },
                typeof(Mpeg4CameraProvider), requests);
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frame);
            lock (requests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:", requests.First());
            lock (requests)
                Assert.Contains("/mpeg4/media RTSP/1.0", requests.First());
        }
    }
}
