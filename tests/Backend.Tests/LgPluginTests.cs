using System;
using System.Collections.Generic;
using System.IO;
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
    // The LG L-series plug-in (Plugin_LG.cs, 859F7DAB-...) loaded by the server's plug-in host: its type's channel made
    // through the registry streams from DevicePluginChannelTests' stand-in RTSP camera on the port the camera's SOAP
    // service gives, and its camera service asks the camera's enabled video profiles (VideoProfileProvider,
    // /httpapi?GetVideoProfileAlias) and lists its SD-card files, of a stand-in web camera. The L-series stream of the
    // Plugin_LG left out of the build (VH_RealTimeFrameProviding_dH265 on 003's RtspFrameProvider), made on its own:
    // its RTSP port asked of the camera's SOAP service, its video from the RTSP camera. All on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class LgPluginTests
    {
        private static readonly Guid LSeries = new Guid("5986FC15-2F76-41B4-A2B3-03AD1D448CCC");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void PluginHostRegistersTheLSeriesWhoseCameraStreamsAndListsItsEnabledProfiles()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("LG L-series", registry.DevTypes[LSeries].DevTypeBrandName + " " + registry.DevTypes[LSeries].DevTypeModelName);
            Assert.Equal(DeviceStorageType.OnDevice, registry.DevTypes[LSeries].StorageType);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var web = StandInCameras.HttpCamera(path => path == "/soap"
                ? "<soap:Envelope><soap:Body><GetRTSPPortResponse><GetRTSPPortResult>" + rtspPort + "</GetRTSPPortResult></GetRTSPPortResponse></soap:Body></soap:Envelope>"
                : "Alias1=Profile1\r\nAlias2=Profile2\r\nAlias3=Profile3\r\nEnabledAlias:1/0/1\r\n", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "lg", DevTypeId = LSeries, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamProfileSetting = true }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<VH_RealTimeFrameProviding_dH265>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Master-0?profile=Master-0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));

                var profiles = (NetworkDeviceBase)((CameraService)cameraService).CapabilitiesProvider;
                DeviceCapabilities capabilities = null;
                var answered = new ManualResetEvent(false);
                profiles.BeginGetCapabilities(result => { capabilities = profiles.EndGetCapabilities(result); answered.Set(); }, null);
                Assert.True(answered.WaitOne(10000));
                Assert.Equal(new[] { "Profile1", "Profile3" }, capabilities.StreamNames);
                lock (webRequests)
                    Assert.Contains(webRequests, r => r.StartsWith("GET /httpapi?GetVideoProfileAlias ") && r.Contains("Authorization: Basic YWRtaW46c2VjcmV0"));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // A camera whose enabled list is shorter than its profiles: the profiles without a digit are left out, and asking
        // again gives the same profiles, not the first answer's ones twice.
        [Fact]
        public void CameraServiceListsTheEnabledProfilesOfAShortEnabledListTheSameEachTimeItIsAsked()
        {
            var web = StandInCameras.HttpCamera(path => "Alias1=Profile1\r\nAlias2=Profile2\r\nAlias3=Profile3\r\nEnabledAlias:1/1\r\n", new List<string>());
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "lg", DevTypeId = LSeries, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var profiles = (NetworkDeviceBase)((CameraService)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef)).CapabilitiesProvider;
                for (int ask = 0; ask < 2; ask++)
                {
                    DeviceCapabilities capabilities = null;
                    Exception error = null;
                    var answered = new ManualResetEvent(false);
                    profiles.BeginGetCapabilities(result =>
                    {
                        try { capabilities = profiles.EndGetCapabilities(result); }
                        catch (Exception e) { error = e; }
                        finally { answered.Set(); }
                    }, null);
                    Assert.True(answered.WaitOne(10000));
                    Assert.Null(error);
                    Assert.Equal(new[] { "Profile1", "Profile2" }, capabilities.StreamNames);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // The camera's SD-card listing asked for the range in the camera's local time; each file listed is a fragment of
        // five minutes from the start its name gives.
        [Fact]
        public void CameraServiceListsTheSdCardFilesAsFiveMinuteFragments()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => "path:20240101/120000+1.AVI\r\npath:20240101/120500+1.AVI\r\n", requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "lg", DevTypeId = LSeries, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var archive = ((CameraService)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef)).ArchiveProvider;
                var start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Local);
                var fragments = archive.GetArchiveFragments(start.ToUniversalTime(), start.AddHours(1).ToUniversalTime());
                Assert.Equal(new[] { start, start.AddMinutes(5) }, fragments.Select(f => f.StartTime.ToLocalTime()));
                Assert.Equal(start.AddMinutes(10), fragments[1].EndTime.ToLocalTime());
                lock (requests)
                    Assert.StartsWith("GET /httpapi?GetSDRecordingFiles&startdate=2024/01/01&starttime=12:00:00&enddate=2024/01/01&endtime=13:00:00 ", requests.Single());
            }
            finally
            {
                web.Stop();
            }
        }

        public LgPluginTests()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "lg-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
        }

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // With the camera's profiles in use the main stream plays Master-0 on the port the camera's GetRTSPPort answers,
        // and hands on the camera's key frame.
        [Fact]
        public void LSeriesStreamPlaysMasterProfileOnThePortTheCamerasSoapServiceGives()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var web = StandInCameras.HttpCamera(path => "<soap:Envelope><soap:Body><GetRTSPPortResponse><GetRTSPPortResult>" + rtspPort +
                "</GetRTSPPortResult></GetRTSPPortResponse></soap:Body></soap:Envelope>", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var driver = new VH_RealTimeFrameProviding_dH265(conParams,
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamProfileSetting = true });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (webRequests) Assert.Contains("<tem:GetRTSPPort/>", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Master-0?profile=Master-0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
