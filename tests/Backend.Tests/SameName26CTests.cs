using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Same-name files (issues 29-31), part cmp26c (session 26): 006's RtspLiveStream.2.cs, another driver than the built
    // RtspLiveStream (in as RtspLiveStream3, on the built RtspFrameProvider), asks the camera's fixed
    // /Streaming/Unicast/channels/<channel><01|02> on 554 (the channel's 554 mapped to a stand-in RTSP camera) and streams
    // its key frame.
    [Collection("LogFacade.LogManager")]
    public class SameName26CTests
    {
        [Fact]
        public void UnicastChannelStreamAsksTheChannelsPathAndStreamsTheKeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-26c-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var driver = new RtspLiveStream3(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/Streaming/Unicast/channels/" + conParams.ChannelNum + "01 ",
                        requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
