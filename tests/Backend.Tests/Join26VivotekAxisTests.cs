using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part vivotek26, session 26): VivotekPlugin's own first-commit drivers, made through the registry as the
    // server makes them, against Dev5moTests' stand-in web camera and DevicePluginChannelTests' stand-in RTSP camera.
    [Collection("LogFacade.LogManager")]
    public class Join26VivotekAxisTests
    {
        private static ICameraServiceProvider Channel(Guid type, int webPort, VideoStreamFormats format)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "vivotek", DevTypeId = type, Ip = "127.0.0.1:" + webPort, Login = "root", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            });
        }

        private static List<NewRawFrameEventArgs> Play(ICameraServiceProvider cameraService, Action<object> check, string log)
        {
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                check(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), log);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // PT-71xx, MPEG-4: SysInfoCameraSubStream reads the RTSP access name and port off the camera's sysinfo.cgi and plays
        // that path on that port.
        [Fact]
        public void Pt71xxPlaysTheAccessNameSysInfoGivesOnItsRtspPort()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            var web = Dev5moTests.HttpCamera(path => path == "/cgi-bin/sysinfo.cgi"
                ? "RTSPAccessName=live.sdp\r\nRTSPPort=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            try
            {
                var frames = Play(Channel(new Guid("A7F7EE66-0C22-4eb3-89ED-362DC8A4CBC8"), ((IPEndPoint)web.LocalEndpoint).Port,
                    VideoStreamFormats.MPEG4), driver => Assert.IsType<SysInfoCameraSubStream>(driver), "no frame");
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // IP-8332, MPEG-4: rtpDefs' Mpeg4RtspStreamProvider asks the operator's getparam.cgi for the RTSP port, the stream's
        // codec (MPEG-4 only) and its RTSP access name, and plays that path on that port.
        [Fact]
        public void Ip8332PlaysTheMpeg4StreamsRtspAccessNameOnTheRtspPort()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            var web = Dev5moTests.HttpCamera(path => path.EndsWith("?network_rtsp_port") ? "network_rtsp_port='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'"
                : path.EndsWith("?videoin_c0_s0_codectype") ? "videoin_c0_s0_codectype='mpeg4'"
                : path.EndsWith("?network_rtsp_s0_accessname") ? "network_rtsp_s0_accessname='live.sdp'" : "", webRequests);
            try
            {
                var frames = Play(Channel(new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235"), ((IPEndPoint)web.LocalEndpoint).Port,
                    VideoStreamFormats.MPEG4), driver => Assert.IsType<Mpeg4RtspStreamProvider>(driver), "no frame");
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // IZ-7151, MJPEG: VivotekMjpegSubStream asks the viewer's getparam.cgi for the codecs and HTTP access names, takes
        // the first MJPEG stream's and hands on the JPEG parts of that page.
        [Fact]
        public void Iz7151StreamsTheJpegPartsOfTheFirstMjpegAccessName()
        {
            var webRequests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
            var page = part.Concat(jpeg).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var web = Dev5moTests.HttpCamera(path => path.StartsWith("/cgi-bin/viewer/getparam.cgi")
                ? Encoding.ASCII.GetBytes("videoin_c0_s0_codectype='h264'\r\nvideoin_c0_s1_codectype='mjpeg'\r\n" +
                    "network_http_s0_accessname='video0.mjpg'\r\nnetwork_http_s1_accessname='video1.mjpg'\r\n")
                : page.Concat(page).ToArray(), webRequests);
            try
            {
                var frames = Play(Channel(new Guid("74930E46-7A9B-4e32-B1F8-2BA8C3EA7D7F"), ((IPEndPoint)web.LocalEndpoint).Port,
                    VideoStreamFormats.MJPEG), driver => Assert.IsType<VivotekMjpegSubStream>(driver), string.Join("|", webRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                lock (webRequests)
                {
                    Assert.StartsWith("GET /cgi-bin/viewer/getparam.cgi?videoin&network_http HTTP/1.1", webRequests[0]);
                    Assert.StartsWith("GET /video1.mjpg HTTP/1.1", webRequests[1]);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        // The config a camera's SDP carries: the visual object sequence, visual object, video object and its layer (the
        // IP-8332's MPEG-4 parser starts frames only after all of them, part rtsp27).
        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001000001B509000001000000012000845D4C28;\r\na=control:trackID=1\r\n";
    }
}
