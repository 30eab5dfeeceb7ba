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
    // Issues 29-31 (part ltv27, session 27): the LTV T series' own drivers (006 LtvCameraPlugin.cs), which stood aliased
    // to other classes: its RTSP stream (RtspStreamProvider.2.cs, in as LtvHSeriesRtspStream) and its PTZ
    // (LtvPtzController.2.cs), both through LtvCameraClient's set/get or camset/camget CGI, made through the registry as
    // the server's host registers them and driven against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join27LtvTests
    {
        private const string TSeriesTypeId = "EE9B2020-0685-4EBF-A6F4-30E8129EF9D5";

        // A camera answering no camget gets the set/get commands: the stream's path is asked with get (both key spellings,
        // "ipcamera=test" after them) and the RTSP session plays the path the camera names, on the channel's 554.
        [Fact]
        public void TSeriesStreamPlaysTheMediaPathTheCameraNames()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            using (var web = new DevAF3Tests.HttpCamera(line => line.Contains("/cgi-bin/get?network.rtsp") ? "{\"network.rtsp.stream.1.url\":[\"ok\", \"live/ch00_0\"]}" : ""))
            {
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } };
                var at = web.Connection();
                var conParams = new ConnectionParameters(Guid.NewGuid(), at.Address, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                try
                {
                    var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(TSeriesTypeId)]
                        .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                    IpDevicesCommon.SystemStarted = true;
                    var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                    Assert.IsType<LtvHSeriesRtspStream>(stream);
                    var frames = new List<Gardalor.Frames.RawFrame>();
                    stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                    stream.StartSessionInternal();
                    try
                    {
                        Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                            string.Join("|", web.Requests.Concat(rtspRequests)));
                    }
                    finally
                    {
                        LiveStreamStop.Await(stream.StopSessionInternal, stream);
                    }
                    lock (web.Requests)
                        Assert.Contains(web.Requests, r => r.StartsWith("GET /cgi-bin/get?network.rtsp.stream.1.url&network.rtsp.stream_1.url&ipcamera=test "));
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch00_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    rtsp.Stop();
                }
            }
        }

        // A camera answering camget gets camset: a continuous pan at full speed goes out scaled to the camera's 3..63
        // (63, and 0 for the still tilt), and Stop resends the move at 0,0.
        [Fact]
        public void TSeriesPtzPansThroughCamsetAndStopsWithAZeroMove()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line => line.Contains("fw_version") ? "{\"system.information.fw_version\":[\"ok\", \"V2.1\"]}" : "OK"))
            {
                var ptz = ((Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(TSeriesTypeId)]
                    .GetCameraService(camera.Connection(), new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } })).PtzController;
                Assert.IsType<LtvPtzController>(ptz);
                ptz.ContiniousMove(100, 0);
                ptz.Stop();

                lock (camera.Requests)
                {
                    Assert.StartsWith("GET /cgi-bin/camget?ipcam.system.information.fw_version ", camera.Requests[0]);
                    Assert.StartsWith("GET /cgi-bin/camset?pt.action.move.continue=63%2C0&ipcamera=test ", camera.Requests[1]);
                    Assert.StartsWith("GET /cgi-bin/camset?pt.action.move.continue=0%2C0&ipcamera=test ", camera.Requests[2]);
                }
            }
        }
    }
}
