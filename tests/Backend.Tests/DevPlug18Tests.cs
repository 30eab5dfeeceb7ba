using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part devPlug18 (session 20): the drivers of the Merit Lilin plug-in (006 AxisPlugin.cs,
    // still out) that came in, each against a stand-in on 127.0.0.1: RtspH264SubStream on 003's RtspFrameProvider and
    // the DVR's PTZ controller DvrPtzController on 003's PtzControllerBase.
    [Collection("LogFacade.LogManager")]
    public class DevPlug18Tests
    {
        public DevPlug18Tests()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devplug18-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
        }

        private static ConnectionParameters Camera(string address, Dictionary<int, ExternalNetworkPortInfo> ports)
        {
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
        }

        // The DALTENIA's H.264 stream: /rtsph264 on the camera's fixed RTSP port 554, mapped to the stand-in's port as
        // a user maps it; the camera's key frame is handed on.
        [Fact]
        public void RtspH264SubStreamAsksForRtsph264OnItsPortAndHandsOnTheKeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } });
                var driver = new RtspH264SubStream(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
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
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/rtsph264 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // The DVR's PTZ capabilities load asks the channel's presets and speed limits: the presets' names come from the
        // answer's CDATA in its order, and the moves the controller offers include the diagonals.
        [Fact]
        public void DvrPtzControllerLoadsTheChannelsPresetsAndCapabilities()
        {
            var pages = new Dictionary<string, string>
            {
                { "/PtzGetPresets/1", "<presets>\n<item id=\"3\"><![CDATA[Gate]]></item>\n<item id=\"7\"><![CDATA[Yard]]></item>\n</presets>" },
                { "/PtzGetCaps/1", "<caps><controlMinSpeed type=\"uint32\">1</controlMinSpeed><controlMaxSpeed type=\"uint32\">15</controlMaxSpeed></caps>" }
            };
            var requests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, requests);
            try
            {
                var ptz = new DvrPtzController(Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()));
                ptz.Reinitialization();

                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                Assert.Equal(PanTiltDirection.UpLeft, ptz.GetCapabilities().SupportedContiniousMoveDirections & PanTiltDirection.UpLeft);
                lock (requests) Assert.Equal(new[] { "GET /PtzGetPresets/1", "GET /PtzGetCaps/1" }, requests.ToArray());
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
