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
    // Issues 29-31 (part rtsp27, session 27): RTSP driver bases that stood aliased to the built RTSP base, now in as the
    // plug-ins' own, made through the registry as the server's host registers them, against stand-ins on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join27RtspTests
    {
        // The LTV Pro series' H.264 stream, CameraStreamProvider2, on its own MotionDetectingStreamBase: with the camera's
        // motion detection on, the base starts the recorder's motion areas (action.fcgi get_setup.event.motion) on the
        // HTTP port before the stream plays from the RTSP port get_setup.network.service names.
        [Fact]
        public void ProSeriesStreamAsksTheMotionAreasOnTheHttpPortAndPlaysTheRtspPort()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/action.fcgi?api=get_setup.network.service", "httpport=80\r\nrtspport=" + ((IPEndPoint)rtsp.LocalEndpoint).Port },
                { "/cgi-bin/action.fcgi?api=get_setup.event.motion", "enable=1\r\nsensitivity=50\r\ncount=0\r\n" },
            }, webRequests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", true, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
                IpDevicesCommon.SystemStarted = true;
                var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                Assert.IsType<CameraStreamProvider2>(stream);
                var frames = new List<Gardalor.Frames.RawFrame>();
                stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        lock (frames) lock (webRequests) return frames.Count > 0 && webRequests.Contains("GET /cgi-bin/action.fcgi?api=get_setup.event.motion");
                    }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
