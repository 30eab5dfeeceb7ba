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
    // Issues 24, 29-31 (part ltv25, session 25): the LTV plug-in (006 LtvCameraPlugin.cs) loaded by the server's plug-in
    // host registers its 21 types (its own and those of the shared Uniview/ISAPI registrars); its L-series channel's main
    // stream is the LTV RTSP driver LtvStreamProvider, which reads the firmware and the RTSP port from the camera's
    // /ini.htm (DevRtspTests' web camera on 127.0.0.1) and plays /Streaming/channels/1 from DevicePluginChannelTests'
    // RTSP camera.
    [Collection("LogFacade.LogManager")]
    public class DevPlug115Tests
    {
        private static readonly Guid LSeries = new Guid("D2E39D86-E597-496F-A127-AB15D3CC91D0");
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void LtvLSeriesChannelStreamsTheH264OfTheRtspPortTheCameraNames()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("LTV LTV-L_Series", types[LSeries].DevTypeBrandName + " " + types[LSeries].DevTypeModelName);
            Assert.Equal(21, types.Values.Count(t => t.DevTypeBrandName == "LTV"));
            Assert.Equal("LTV-1RN/3RN", types[new Guid("8ADA93DB-AE02-4969-A541-F50FBDA8CEF3")].DevTypeModelName);
            Assert.Equal("LTV-E_Series", types[new Guid("702C805C-7202-45CB-9A9B-34D7D7C657EC")].DevTypeModelName);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { "/ini.htm?softwareversion", "softwareversion=IPC_v4.3.0" },
                { "/ini.htm?rtspport", "rtspport=" + rtspPort },
            }, webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv", DevTypeId = LSeries, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<LtvStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Streaming/channels/1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The Pro series' device-parameter hook hands a format-3 stream to its ITX driver (CameraStreamProvider2), which reads
        // the codec settings from /cgi-bin/action.fcgi and posts them back with the main stream's resolution replaced,
        // the frame rate (the camera's own, as the channel asks) left.
        [Fact]
        public void ProSeriesSetsTheMainStreamsResolutionInTheCamerasCodecSettings()
        {
            int answered = 0;
            using (var camera = new DevAF3Tests.HttpCamera(line => Interlocked.Increment(ref answered) == 1
                ? "resolution0=1920x1080&fps0=25&resolution1=640x360&fps1=15" : "OK"))
            {
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = (VideoStreamFormats)3, VideoResolution = new System.Drawing.Size(1280, 720), IsUsingCamFrameRateSetting = true,
                };
                Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .SetDeviceParameters(camera.Connection(), subParams));

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.StartsWith("POST /cgi-bin/action.fcgi HTTP/1.1", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\naction=get_setup&menu=video.codec", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\naction=set_setup&menu=video.codec&resolution0=1280x720&fps0=25&resolution1=640x360&fps1=15", camera.Requests[1]);
                }
            }
        }

        // The NVR-M series' archive list (DynamicArchiveFragmentProvider, moved from LTV_CameraService.cs): the channel's
        // track is found among the ISAPI record tracks through the SelfExt dynamic streaming channels and video inputs,
        // then searched through the PSIA device client (firmware 5.5: times in UTC).
        [Fact]
        public void NvrMSeriesArchiveListSearchesTheTrackOfTheDynamicStreamingChannel()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line =>
                line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels ") ? "<List><dynStreamingChannel><id>101</id></dynStreamingChannel></List>"
                : line.StartsWith("GET /ISAPI/ContentMgmt/record/tracks ") ? "<TrackList><Track><id>101</id><SrcChannel>1</SrcChannel></Track></TrackList>"
                : line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynVideo/inputs ") ? "<List><DynVideoInputChannel><id>1</id></DynVideoInputChannel></List>"
                : line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>"
                : "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList><searchMatchItem>" +
                  "<timeSpan><startTime>2026-12-01T10:00:00Z</startTime><endTime>2026-12-01T10:30:00Z</endTime></timeSpan>" +
                  "<mediaSegmentDescriptor><playbackURI>rtsp://127.0.0.1/Streaming/tracks/101?starttime=20261201T100000Z&amp;" +
                  "endtime=20261201T103000Z</playbackURI></mediaSegmentDescriptor></searchMatchItem></matchList></CMSearchResult>"))
            {
                var fragments = new DynamicArchiveFragmentProvider(camera.Connection()).GetArchiveFragments(
                    new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));

                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc), fragment.EndTime);
                lock (camera.Requests)
                    Assert.Contains("<trackID>101</trackID>", Assert.Single(camera.Requests, r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1")));
            }
        }
    }
}
