using System;
using System.Collections.Generic;
using System.IO;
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
    // Issues 24, 29-31 (part beward24, session 24): the Beward plug-in (BewardDevicePlugin.cs) loaded by the server's
    // plug-in host; its B-Series channel made through the registry as the server makes it, the main stream
    // (BewardBSeriesVideoSubStream, joined to the built Beward RTSP stream RtspStreamProviderPrimary) asking the RTSP port
    // of Dev5moTests' stand-in web camera and playing DevicePluginChannelTests' stand-in RTSP camera there, on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug107Tests
    {
        private static readonly Guid BSeries = new Guid("9E440D53-60C5-4943-AEBF-D68FB2F2DD4D");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheBewardTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Beward B-Series, DSxxM(P), DKxxxP", types[BSeries].DevTypeBrandName + " " + types[BSeries].DevTypeModelName);
            Assert.Equal("BDRxxx", types[new Guid("F6B3849E-46F0-49B6-B9C9-0A4572321D3F")].DevTypeModelName);
            Assert.Equal("SV-series", types[new Guid("B543E615-4681-4A56-878B-6A5F9BE1E155")].DevTypeModelName);
            Assert.Equal("TFR-xxxx", types[new Guid("88ED7D37-14F4-4F51-AE4D-06C96A3D4F41")].DevTypeModelName);
        }

        // An H.264 main stream: the RTSP port asked of /cgi-bin/rtsp_cgi, then /av0_0 played there; its key frame handed on.
        [Fact]
        public void BSeriesChannelStreamsTheCamerasFirstRtspStream()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = Dev5moTests.HttpCamera(path => path.StartsWith("/cgi-bin/rtsp_cgi")
                ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "beward", DevTypeId = BSeries, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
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
                Assert.IsType<RtspStreamProviderPrimary>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (rtspRequests)
                Assert.Contains("/av0_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The B-Series playback (BewardBSeriesPlaybackSubStream, on 003's ArchiveFrameSourceBase): the camera's record
        // files listed through storagemanagement.cgi, the RTSP port asked of /cgi-bin/rtsp_cgi, the main stream path with
        // the asked time played there; its key frame handed on.
        [Fact]
        public void BSeriesPlaybackPlaysTheMainPathFromTheAskedTime()
        {
            var asked = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Local).ToUniversalTime();
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(query => query.StartsWith("/cgi-bin/rtsp_cgi") ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n"
                : query.StartsWith("/cgi-bin/admin/storagemanagement.cgi?action=list") ? "A0_20260101_100000.avi 2026-01-02 10:00:00 2097152\r\n" : "", webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-plug107-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("BewardBSeriesPlaybackSubStream", true),
                    conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                    Assert.Contains("/av0_0?starttime=" + asked.ToString("yyyyMMdd'T'HHmmss") + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
