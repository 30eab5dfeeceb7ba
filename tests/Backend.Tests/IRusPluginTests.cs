using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The iRus plug-in loaded by the server's plug-in host; a channel of its recorder type made through the registry as
    // the server makes it plays its archive against stand-ins on 127.0.0.1 (a web camera answering the ISAPI and PSIA
    // pages, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class IRusPluginTests
    {
        // The iRus plug-in's recorder (DeviceTypeRegistration.2.cs) plays its archive through ArchiveSubStreamProvider2, the
        // PSIA archive stream on the built RTSP archive base: the ISAPI track of the channel and its RTSP port, the fragment
        // the PSIA search finds, its playback path asked over RTSP from the asked time.
        [Fact]
        public void IRusRecorderPlaysTheArchiveFragmentItsSearchFinds()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("iRus iRUS-IPXXXX", registry.DevTypes[new Guid("FF32C7FF-9C3D-4DF2-84D5-5BBDC01526B2")].DevTypeBrandName + " " +
                registry.DevTypes[new Guid("FF32C7FF-9C3D-4DF2-84D5-5BBDC01526B2")].DevTypeModelName);
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StilSoftPluginTests.StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) =>
                line.StartsWith("GET /ISAPI/Streaming/channels ") ? "<StreamingChannelList><StreamingChannel><id>101</id><Transport><rtspPortNo>" + rtspPort +
                    "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>"
                : line.StartsWith("GET /ISAPI/ContentMgmt/record/tracks ") ? "<TrackList><Track><id>101</id><SrcChannel>1</SrcChannel></Track></TrackList>"
                : line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>"
                : line.StartsWith("POST /PSIA/ContentMgmt/search ") ? "<CMSearchResult><responseStatusStrg>OK</responseStatusStrg><matchList><searchMatchItem><timeSpan>" +
                    "<startTime>" + asked.AddSeconds(-30).ToString("yyyy-MM-ddTHH:mm:ssZ") + "</startTime><endTime>" + asked.AddMinutes(59).AddSeconds(30).ToString("yyyy-MM-ddTHH:mm:ssZ") +
                    "</endTime></timeSpan><mediaSegmentDescriptor><playbackURI>rtsp://127.0.0.1/Streaming/tracks/101?starttime=a&amp;endtime=b</playbackURI>" +
                    "</mediaSegmentDescriptor></searchMatchItem></matchList></CMSearchResult>"
                : "<VideoInputChannelList/>", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "nvr", DevTypeId = new Guid("5EAE91D6-D32F-4499-BEB5-3EDBCC6F60B6"), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("ArchiveSubStreamProvider2", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Streaming/tracks/101?starttime=a&endtime=b ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("Range: clock=" + asked.ToString("yyyyMMddTHHmmss"), rtspRequests.First(r => r.StartsWith("PLAY")));
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
