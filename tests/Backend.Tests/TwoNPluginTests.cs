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
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // The 2N plug-in (IpDevicePlugin2) and the WatchMaster IP plug-in, loaded by the server's plug-in host; a channel of
    // the 2N IP Solo type streaming from a stand-in RTSP camera on 127.0.0.1 (DevicePluginChannelTests' camera, its 554
    // mapped to the stand-in's port), and the 2N Access Unit's log subscription (its channel's events stream and
    // AccessUnitEventMonitor) against a stand-in unit on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class TwoNPluginTests
    {
        private static readonly Guid IpSoloType = new Guid("D9E12DF9-F871-4D54-B5B7-BC88EF7E4009");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void ServersPluginHostRegistersTheTypesOfThePlugins()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var expected = new Dictionary<Guid, string>
            {
                { new Guid("FE2BC2C9-00D0-40CE-9A36-5AB97AF0CB49"), "2N Access Unit" },
                { IpSoloType, "2N IP Solo" },
                { new Guid("2B57F9CB-DCC1-4268-A91D-04A445497104"), "DRS WatchMaster IP" },
            };
            foreach (var type in expected)
                Assert.Equal(type.Value, registry.DevTypes[type.Key].DevTypeBrandName + " " + registry.DevTypes[type.Key].DevTypeModelName);
        }

        // IpDevicePlugin2: the server's main stream of an IP Solo channel is H264RtspStream, which asks for /h264_stream on
        // the RTSP port (554, mapped by the channel's port settings) and hands the H.264 key frame to the server's main stream.
        [Fact]
        public void IpSoloChannelStreamsH264StreamFromTheRtspPort()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpSoloType, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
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
                Assert.Equal("H264RtspStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/h264_stream ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // IpDevicePlugin2: the inputs/events stream of an Access Unit channel is AccessUnitAlarmSubStream, which subscribes
        // to the unit's log, pulls with the id the unit answered and unsubscribes it when the channel stops.
        [Fact]
        public void AccessUnitChannelEventsStreamSubscribesPullsAndUnsubscribes()
        {
            var requests = new List<string>();
            var unit = StandInCameras.HttpCamera((line, body) =>
                line.Contains("/api/log/subscribe") ? "{\"success\":true,\"result\":{\"id\":\"42\"}}"
                : line.Contains("/api/log/pull") ? "{\"success\":true,\"result\":{\"events\":[]}}"
                : "{\"success\":true}", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "unit", DevTypeId = new Guid("FE2BC2C9-00D0-40CE-9A36-5AB97AF0CB49"),
                Ip = "127.0.0.1:" + ((IPEndPoint)unit.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.IO);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
            Func<string[]> lines = () => { lock (requests) return requests.Select(r => r.Split('\r')[0]).ToArray(); };
            try
            {
                Assert.Equal("AccessUnitAlarmSubStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => lines().Contains("GET /api/log/pull?id=42 HTTP/1.1"), 10000), string.Join("|", lines()));
                Assert.StartsWith("GET /api/log/subscribe?include=-1&filter=CardEntered,UserAuthenticated ", Uri.UnescapeDataString(lines()[0]));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            Assert.True(SpinWait.SpinUntil(() => lines().Contains("GET /api/log/unsubscribe?id=42 HTTP/1.1"), 10000), string.Join("|", lines()));
            unit.Stop();
        }

        private static ConnectionParameters Params(TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "two-nplugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        private static string[] Lines(List<string> requests)
        {
            lock (requests) return requests.Select(r => Uri.UnescapeDataString(r.Split('\r')[0])).ToArray();
        }

        // AccessUnitEventMonitor: Subscribe keeps the id the unit answers, the pull and the unsubscribe carry it; a
        // subscription the unit refuses leaves no id, so nothing is pulled.
        [Fact]
        public void AccessUnitEventMonitorSubscribesPullsWithTheIdAndResubscribes()
        {
            var requests = new List<string>();
            bool refuse = false;
            var unit = StandInCameras.HttpCamera((line, body) =>
                refuse ? "{\"success\":false,\"error\":{\"code\":8}}"
                : line.Contains("/api/log/subscribe") ? "{\"success\":true,\"result\":{\"id\":\"42\"}}"
                : line.Contains("/api/log/pull") ? "{\"success\":true,\"result\":{\"events\":[]}}"
                : "{\"success\":true}", requests);
            try
            {
                var monitor = Activator.CreateInstance(T("AccessUnitEventMonitor"), Params(unit), new CgiWebClient(), 2500);
                T("AccessUnitEventMonitor").GetMethod("Subscribe").Invoke(monitor, null);
                T("AccessUnitEventMonitor").GetMethod("PullEvents").Invoke(monitor, null);
                T("AccessUnitEventMonitor").GetMethod("Resubscribe").Invoke(monitor, null);
                Assert.Equal(new[]
                {
                    "GET /api/log/subscribe?include=-2&filter=CardEntered,UserAuthenticated HTTP/1.1",
                    "GET /api/log/pull?id=42 HTTP/1.1",
                    "GET /api/log/unsubscribe?id=42 HTTP/1.1",
                    "GET /api/log/subscribe?include=-2&filter=CardEntered,UserAuthenticated HTTP/1.1",
                }, Lines(requests));

                refuse = true;
                var refused = Activator.CreateInstance(T("AccessUnitEventMonitor"), Params(unit), new CgiWebClient(), 2500);
                T("AccessUnitEventMonitor").GetMethod("Subscribe").Invoke(refused, null);
                T("AccessUnitEventMonitor").GetMethod("PullEvents").Invoke(refused, null);
                Assert.Equal(5, Lines(requests).Length);
            }
            finally { unit.Stop(); }
        }

        internal static Type T(string name) => typeof(PluginFactory).Assembly.GetType(name, true);
    }
}
