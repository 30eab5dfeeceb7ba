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
    // Issues 29-31 (part ltv26b, session 26): the LTV plug-in's NVR-M series, loaded by the server's plug-in host, runs
    // through its first-commit drivers (ChannelStreamProvider.2.cs, ForwardArchiveStream.cs) in place of the aliases to
    // other families' classes, against the web camera of MideDorPartHTests and the RTSP camera of DevicePluginChannelTests.
    [Collection("LogFacade.LogManager")]
    public class Join26LtvArchiveTests
    {
        private static readonly Guid NvrMSeries = new Guid("4AEA0EB1-7A39-4480-B0EE-019F571BE290");
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static string DynamicChannels(int rtspPort)
        {
            return "<List><dynStreamingChannel><id>102</id><rtspPortNo>1</rtspPortNo></dynStreamingChannel><dynStreamingChannel><id>101</id>" +
                "<rtspPortNo>" + rtspPort + "</rtspPortNo><rtpTransportType>RTP/TCP</rtpTransportType></dynStreamingChannel></List>";
        }

        // The main stream: the dynamic streaming channel "<channel>01" of the SelfExt list, its RTSP port and its path.
        [Fact]
        public void NvrMSeriesMainStreamPlaysTheDynamicStreamingChannelOfItsNumber()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels ")
                ? DynamicChannels(rtspPort) : "<List/>", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv-m", DevTypeId = NvrMSeries, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("ChannelStreamProvider", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels/101 ",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The archive played backward: the channel's track among the record tracks of the dynamic channels, the fragment
        // its PSIA search finds, the track asked over RTSP from the day before the asked day to the asked time at scale -1,
        // the key frame stamped with the asked time.
        [Fact]
        public void NvrMSeriesArchivePlaysBackwardFromTheAskedTime()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) =>
                line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels ") ? DynamicChannels(rtspPort)
                : line.StartsWith("GET /ISAPI/ContentMgmt/record/tracks ") ? "<TrackList><Track><id>101</id><SrcChannel>1</SrcChannel></Track></TrackList>"
                : line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>"
                : line.StartsWith("POST /PSIA/ContentMgmt/search ") ? "<CMSearchResult><responseStatusStrg>OK</responseStatusStrg><matchList><searchMatchItem><timeSpan>" +
                    "<startTime>" + asked.AddMinutes(-30).ToString("yyyy-MM-ddTHH:mm:ssZ") + "</startTime><endTime>" + asked.AddMinutes(30).ToString("yyyy-MM-ddTHH:mm:ssZ") +
                    "</endTime></timeSpan></searchMatchItem></matchList></CMSearchResult>"
                : "<List/>", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ltv-m", DevTypeId = NvrMSeries, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, false, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("ArchiveChannelStreamProvider", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Streaming/tracks/101?starttime=", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    var play = rtspRequests.First(r => r.StartsWith("PLAY"));
                    Assert.Contains("Range: clock=" + asked.Date.AddDays(-1).ToString("yyyyMMddTHHmmss"), play);
                    Assert.Contains("Scale: -1.000", play);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // The RNE recorder's archive (MideDorMultiChanDevice.cs): its list through ArchiveFragmentProxy (the device's time
        // zone, then SearchByTime with the fragment's seconds on its start), its stream ArchiveMainStream asking the
        // recorder's chID/date/time/timelen path over RTSP from npt 1.000 (the RTSP port given for 554 on the channel).
        [Fact]
        public void RneRecorderPlaysTheArchiveItsTimeSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => line.StartsWith("GET /GetDateAndTime ")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT+00:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\" seconds=\"3600\">" +
                  asked.AddSeconds(-30).ToString("yyyy-MM-dd HH:mm:ss") + "</starttime></item></searchResult></config>", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ltv-rne", DevTypeId = new Guid("A7739FC3-E09C-497D-A1AF-75ECDC53DB6D"), ChannelNum = 1,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var fragment = Assert.Single(((CameraStreamProvider)cameraService).AnalystControllerSource.GetArchiveFragments(asked.AddHours(-1), asked));
            Assert.Equal(asked.AddSeconds(-30), fragment.StartTime);
            Assert.Equal(asked.AddSeconds(3570), fragment.EndTime);
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("ArchiveMainStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (webRequests)
                    Assert.Contains("<starttime type=\"string\">" + asked.ToString("yyyy-MM-dd"), webRequests.First(r => r.StartsWith("POST /SearchByTime/1 ")));
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/chID=1&date=" + asked.ToString("yyyy-MM-dd") + "&time=10:00:30&timelen=3570&streamType=main ",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("Range: npt=1.000-", rtspRequests.First(r => r.StartsWith("PLAY")));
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
