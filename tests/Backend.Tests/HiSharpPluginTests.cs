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
    // The fuller HI SHARP plug-in (DeviceRegistrationPlugin2, id 0F60EB20; the built HiSharpPlugin is left out as its
    // repeat) loaded by the server's plug-in host with its four types, and its DVR fw 1.0.x type's live
    // (NvrLiveSubStream) and archive (TimezoneArchiveStream) streams made through the registry as the server makes
    // them, against stand-in recorders (a web and an RTSP stand-in) on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class HiSharpPluginTests
    {
        private static readonly Guid Dvr10Type = new Guid("4106B058-56A8-4FD7-B66B-1A71C4BD2F00");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostHoldsTheFullerPluginWithItsFourTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<DeviceRegistrationPlugin2>(Assert.Single(registry.Plugins, p => p.Id == new Guid("0F60EB20-DCD2-49FE-8AE0-E4895124E098")));
            foreach (var type in new[] { "00CE1965-A37B-45FE-AF61-9CF95FBBF00C IPCAM", "D139B331-0B75-4D10-9355-34A71D4297F3 NVR",
                                         "4106B058-56A8-4FD7-B66B-1A71C4BD2F00 DVR fw: 1.0.x", "DC338783-6DCA-4E41-BB5C-4758E6B9E1AB DVR fw: 1.3.x" })
                Assert.Equal("HI SHARP " + type.Substring(37), registry.DevTypes[new Guid(type.Substring(0, 36))].DevTypeBrandName + " " + registry.DevTypes[new Guid(type.Substring(0, 36))].DevTypeModelName);
        }

        // A DVR fw 1.0.x channel's main stream is NvrLiveSubStream: the path the recorder's GetStreamCaps gives, asked
        // over RTSP on the recorder's port 554, its JPEG pictures (the one format the type registers) handed to the
        // server's main stream.
        [Fact]
        public void Dvr10ChannelStreamsTheRecordersLiveVideo()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n", new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<config><rtspUrl><![CDATA[rtsp://127.0.0.1:554/chID=3&streamType=main]]></rtspUrl></config>", webRequests);
            var cameraService = Dvr10Channel(web, rtspPort, 3);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<NvrLiveSubStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                lock (webRequests) Assert.StartsWith("GET /GetStreamCaps/3 ", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/chID=3&streamType=main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // Its archive is TimezoneArchiveStream: the asked moment in the recorder's zone (GMT-03:00, which the recorder
        // means as three hours ahead of UTC) on the chID/date/time/timelen path, the length from the UTC bounds of the
        // fragment its time search found.
        [Fact]
        public void Dvr10ArchiveAsksTheMomentInTheRecordersZone()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => line.StartsWith("GET /GetDateAndTime ")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT-03:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\">" +
                  asked.AddHours(3).AddSeconds(-30).ToString("yyyy-MM-dd HH:mm:ss") + "</starttime><seconds>3600</seconds></item></searchResult></config>", webRequests);
            var cameraService = Dvr10Channel(web, rtspPort, 1);
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.IsType<TimezoneArchiveStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/chID=1&date=" + asked.AddHours(3).ToString("yyyy-MM-dd") + "&time=13:00:30&timelen=3570&streamType=main ",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // A channel of the DVR fw 1.0.x type made by the server's registry: its HTTP on the web stand-in, its port 554 the
        // RTSP stand-in's, its main format the one the type registers (MJPEG).
        private static ICameraServiceProvider Dvr10Channel(System.Net.Sockets.TcpListener web, int rtspPort, int channel)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "hisharp-dvr", DevTypeId = Dvr10Type, ChannelNum = channel,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            });
        }
    }
}
