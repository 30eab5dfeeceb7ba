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
    // Issues 29-31 (part ltv26a, session 26): LTV drivers that stood aliased to other classes, now the plug-in's own
    // (006 LtvCameraPlugin.cs), made through the registry as the server's host registers them and driven against
    // DevAF3Tests' stand-in web camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join26LtvLiveTests
    {
        private static Gardalor.IpDevices.Registration.CameraService Service(string typeId, DevAF3Tests.HttpCamera camera)
        {
            return (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(typeId)].GetCameraService(camera.Connection(),
                new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
        }

        // The RTM-082's PTZ, StreamProviderFactory: the PSIA PTZ controller on the ISAPI root, so the PTZ channel is read
        // from /ISAPI/PTZ/channels/1 and the home position asked under it.
        [Fact]
        public void Rtm082PtzGoesHomeUnderTheIsapiRoot()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line => line.StartsWith("GET ") ? "<PTZChannel><id>7</id></PTZChannel>" : "<ResponseStatus/>"))
            {
                var ptz = Service("BD78B69E-CA2B-4D13-BCB3-46CAE29DABB8", camera).PtzController;
                Assert.Equal("StreamProviderFactory", ptz.GetType().Name);
                ptz.Reinitialization();
                ptz.MoveToHome();

                lock (camera.Requests)
                {
                    Assert.StartsWith("GET /ISAPI/PTZ/channels/1 HTTP/1.1", camera.Requests[0]);
                    Assert.StartsWith("POST /ISAPI/PTZ/channels/7/homeposition/goto HTTP/1.1", camera.Requests[camera.Requests.Count - 1]);
                }
            }
        }

        // The Pro series' PTZ, PtzController8: a continuous pan asks action.fcgi's conmove with the speed set off the
        // 18000 centre, and Stop sends the centre on both axes.
        [Fact]
        public void ProSeriesPtzPansThroughActionFcgiAndStopsAtTheCentre()
        {
            using (var camera = new DevAF3Tests.HttpCamera(line => "OK"))
            {
                var ptz = Service("2E8EE912-12F6-4CF3-8145-1DCC47D78D38", camera).PtzController;
                Assert.IsType<PtzController8>(ptz);
                ptz.ContiniousMove(100, 0);
                ptz.Stop();

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.StartsWith("GET /cgi-bin/action.fcgi?api=set_setup.ptz.conmove&continue_pan_move=21500&continue_tilt_move=18000 ", camera.Requests[0]);
                    Assert.StartsWith("GET /cgi-bin/action.fcgi?api=set_setup.ptz.conmove&continue_pan_move=18000&continue_tilt_move=18000 ", camera.Requests[1]);
                }
            }
        }
        // The Pro series' MJPEG stream, BasicCameraStreamProvider (moved from MideDor.8.cs), as the type's device-parameter
        // hook hands it a format-1 stream: the codec settings read from action.fcgi and posted back with the JPEG quality
        // the compression level gives (50 of 0..100 -> 50), the frame rate (the camera's own, as the channel asks) left.
        [Fact]
        public void ProSeriesSetsTheMjpegQualityInTheCamerasCodecSettings()
        {
            int answered = 0;
            using (var camera = new DevAF3Tests.HttpCamera(line => Interlocked.Increment(ref answered) == 1 ? "resolution0=1280x720&fps0=25&jpegqual=80" : "OK"))
            {
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = (VideoStreamFormats)1, IsUsingCamFrameRateSetting = true, CompressionLevel = 50, CompressionRange = new CompressionRange(0, 100),
                };
                Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .SetDeviceParameters(camera.Connection(), subParams));

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.EndsWith("\r\n\r\naction=get_setup&menu=video.codec", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\naction=set_setup&menu=video.codec&resolution0=1280x720&fps0=25&jpegqual=50", camera.Requests[1]);
                }
            }
        }
        // The NVR Pro's live stream, RtspLiveStreamProvider (on the built RTSP base): the RTSP port read from the web
        // interface's webra_fcgi.fcgi network.ipsetup, then /live with the channel's masks and stream index played. The
        // camera service makes the stream as the server does, for the plug-in's own format 3 (H.264).
        [Fact]
        public void NvrProLiveStreamPlaysTheChannelMaskOnTheRtspPortTheRecorderNames()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/webra_fcgi.fcgi?api=get_setup.network.ipsetup", "httpport=80\r\nrtspport=" + rtspPort },
            }, webRequests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("63CEC9A4-36F3-4FC2-9619-601A4B91CBEE")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
                IpDevicesCommon.SystemStarted = true;
                var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                Assert.IsType<RtspLiveStreamProvider>(stream);
                var frames = new List<Gardalor.Frames.RawFrame>();
                stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/live?Live_video_channel_mask=0x00000001&Live_audio_channel_mask=0x00000001" +
                        "&Live_iframe_only=0&Live_stream_index=1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
