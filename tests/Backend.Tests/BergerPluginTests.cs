using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.AxyCam.Models.Alarm;
using Xunit;

namespace Backend.Tests
{
    // The Berger plug-in (BergerPlugin) loaded by the server's plug-in host: its types; a BG-IPX20 channel made through
    // the registry as the server makes it, its H.264 main stream (UrlStreamProvider, the type the plug-in maps each
    // configured stream's video and sound names to) streaming from a stand-in RTSP camera on 127.0.0.1 (the channel's
    // port 554 pointed at it); the BG-IP4X kit's discovery filter and its alarm stream (AxyCamAdSeriesAlarmSubStream)
    // against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class BergerPluginTests
    {
        private static readonly Guid BgIp4x = new Guid("BB4E3778-9E98-41BA-BFE7-0E8D788C3FCA");

        private static readonly Guid BgIpx20 = new Guid("B3E27E95-53CF-48A0-8950-68250027FE0E");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void PluginRegistersTheBergerTypesAndABgIpx20ChannelStreamsTheCamerasH264()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Berger BG-IP4X", registry.DevTypes[BgIp4x].DevTypeBrandName + " " + registry.DevTypes[BgIp4x].DevTypeModelName);
            Assert.Equal("Berger BG-IPX20", registry.DevTypes[BgIpx20].DevTypeBrandName + " " + registry.DevTypes[BgIpx20].DevTypeModelName);
            Assert.True(registry.RtfrReferences[BgIpx20].ContainsKey(VideoStreamFormats.H264));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = BgIpx20, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("UrlStreamProvider", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/1/\d ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // BG-IP4X's kit: the Belravio multicast finder (DHDiscovery3) with the plug-in's filter, which allows a device whose
        // DHDiscover reply (kept under the finder's key) names the BG-IP4X as its DeviceType and leaves any other to the
        // kit's other verificators.
        [Fact]
        public void BgIp4xKitAllowsADeviceWhoseDiscoveryReplyNamesItsDeviceType()
        {
            var kit = PluginFactory.GetDeviceRegistry().DevTypes[BgIp4x].GetDiscoveryKit();
            var belravio = kit.Tools.First(t => t.Key is DHDiscovery3).Value;
            Func<string, DeviceInformation> found = reply => new DeviceInformation
            {
                IpAddress = "127.0.0.1", AdditionalParameters = { { DHDiscovery3.DiscoveryResponseKey, reply } }
            };

            Assert.Equal("admin", kit.AuthInformation.UserName);
            Assert.Equal(VerificationType.Allowed, belravio.IdentifyDevice(found("{ \"params\" : { \"deviceInfo\" : { \"DeviceType\" : \"BG-IP4X\", \"HttpPort\" : 80 } } }")));
            Assert.Equal(VerificationType.Skip, belravio.IdentifyDevice(found("{ \"params\" : { \"deviceInfo\" : { \"DeviceType\" : \"IPC-HDW\" } } }")));
            Assert.Equal(VerificationType.Skip, belravio.IdentifyDevice(new DeviceInformation { IpAddress = "127.0.0.1" }));
        }

        // AxyCamAdSeriesAlarmSubStream (BG-IP4X's alarm stream): with input processing on it reads the inputs' count once,
        // then their states as a mask from the camera's alarm CGI, and reports the input whose bit is set (the second) as on.
        [Fact]
        public void AxyCamAlarmStreamReportsTheInputOfTheSetBit()
        {
            PluginFactory.GetDeviceRegistry(); // as the server starts: the plug-ins hand the drivers the host's camera log
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/alarm.cgi?action=getInSlots", "result=2\r\n" }, { "/cgi-bin/alarm.cgi?action=getInStates", "result=2\r\n" }
            }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new AxyCamAdSeriesAlarmSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                driver.EventReceived += (sender, args) =>
                {
                    var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (ev != null && ev.Level == 1) lock (events) events.Add(ev);
                };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events) Assert.Equal(2, events[0].InputNumber);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                {
                    Assert.Equal("GET /cgi-bin/alarm.cgi?action=getInSlots", requests[0]);
                    Assert.Equal("GET /cgi-bin/alarm.cgi?action=getInStates", requests[1]);
                    Assert.Equal(1, requests.Count(r => r.EndsWith("getInSlots")));
                }
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
