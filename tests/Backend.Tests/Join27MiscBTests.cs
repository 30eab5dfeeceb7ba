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
    // Issues 29-31 (part misc27b, session 27): the Uniview recorder type (UniviewDeviceRegistrar.cs), loaded by the server's
    // plug-in host, plays its archive through its first-commit driver CgiArchiveStream.cs in place of the alias to the
    // camera's LazyArchiveStream, against the web camera of MideDorPartHTests and the RTSP camera of DevicePluginChannelTests.
    [Collection("LogFacade.LogManager")]
    public class Join27MiscBTests
    {
        private static readonly Guid Recorder = new Guid("28FAB698-8D64-4C58-8B70-D7B21EA2C334");
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The recorder's archive list is its main-cgi record search (login, task number 88, search 78); the stream asks the
        // replay path of the found fragment's seconds on the channel over RTSP.
        [Fact]
        public void UniviewRecorderReplaysTheFragmentItsCgiSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            long begin = (long)(asked.AddSeconds(-30) - new DateTime(1970, 1, 1)).TotalSeconds;
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = MideDorPartHTests.HttpCamera((line, body) => body.StartsWith("lLan=1") ? "{\"u32UserLoginHandle\":77,\"x\":0}"
                : body.Contains("\"cmd\":88") ? "{\"u32Task_No\": 5,\"x\":0}"
                : body.Contains("\"cmd\":78") ? "{\"recordListV2\":\t[{\"u32Begin\":\t" + begin + ",\"u32End\":\t" + (begin + 3600) + "}]}" : "", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "uniview-nvr", DevTypeId = Recorder, ChannelNum = 2, IsMultiChannelServer = true,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("CgiArchiveStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (webRequests)
                    Assert.Contains("\"focusCamCode\":\"1100020001000002\"", webRequests.First(r => r.Contains("\"cmd\":78")));
                lock (rtspRequests)
                    Assert.Contains("/c2/b" + begin + "/e" + (begin + 3600) + "/replay/ ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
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
