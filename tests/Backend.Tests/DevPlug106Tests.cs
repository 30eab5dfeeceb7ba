using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Basic.Device.Analysts.ThermalAlarm;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part melnonex24 (session 24): the Melnonex plug-in (006 DevicePlugin.cs, the newer
    // version of MelnonexPlugin.cs) loaded by the server's plug-in host with its five types; a channel of its (IPC, SD)-Series
    // (Firmware 2.800+) made through the registry streams its main stream over RTSP (DynacolorLiveStream) from
    // DevicePluginChannelTests' RTSP camera; the type's thermal analyst (ThermalAlarmProvider) reads the camera's event
    // stream from Dev24xTests' camera.
    [Collection("LogFacade.LogManager")]
    public class DevPlug106Tests
    {
        private static readonly Guid IpcFirmware2800 = new Guid("3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A");

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The five types in the plug-in's order of names; the Firmware 2.800+ camera's main stream asks the realmonitor
        // path of channel 1 (the channel's 0 sent as 1), subtype 0, and hands the camera's H.264 key frame to SubStreamA.
        [Fact]
        public void MelnonexTypesRegisterAndTheFirmware2800CameraStreamsItsRealmonitorPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "Melnonex (IPC, SD)-Series", "Melnonex (IPC, SD)-Series (Firmware 2.800+)", "Melnonex DHOP Series", "Melnonex Video Recorder", "Melnonex VTO-XXXX" },
                new[] { "651BB7C7-24C4-400D-97D0-59B20E381F8C", "3ABD8929-CD0E-4FF2-A40C-AC1A2153B28A", "15A7D2F9-7AEE-4B8C-84D1-A7C1B3C65039",
                    "D762CA7A-4F94-4FFB-9116-936C2E820133", "2F3B2BC6-241E-4875-A807-A7EC05B36446" }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName).ToArray());
            Assert.True(registry.RtfrReferences[IpcFirmware2800].ContainsKey(VideoStreamFormats.H265));

            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpcFirmware2800, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<DynacolorLiveStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam/realmonitor\?channel=1&subtype=0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The type's analyst, keyed under the temperature analyst's id: of the camera's event stream a hot spot's start
        // becomes the thermal alarm with its temperature and a 0.2 square around its point (0..8192 mapped onto 0..1); its
        // stop is skipped.
        [Fact]
        public void ThermalAnalystSendsTheHotSpotStartOfTheEventStream()
        {
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpcFirmware2800, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var analystType = service.AnalystTypes[new TemperatureReceivingAnalystDescription().Id];
            Assert.Equal(typeof(ThermalAlarmProvider), analystType);

            const string hotSpot = "Code=HotSpotWarning;action={0};index=0;data={{\"AlarmCondition\":\"Above\",\"HotSpotValue\":{1},\"Point\":[4096,2048],\"TemperatureUnit\":\"Centigrade\"}}\r\n";
            var requests = new List<string>();
            var camera = Dev24xTests.Camera(requests, "-", "", "/cgi-bin/eventManager.cgi?action=attach&codes=[All]",
                new[] { "text/plain", string.Format(hotSpot, "Stop", "30.5") }, new[] { "text/plain", string.Format(hotSpot, "Start", "45.5") });
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(analystType, conParams, new SubStreamParameters(StreamTypes.Main));
            var alarms = new List<CameraBuiltInThermalAlarmEvent>();
            stream.EventReceived += (sender, e) => { lock (alarms) if (e.Event is CameraBuiltInThermalAlarmEvent alarm) alarms.Add(alarm); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (alarms) return alarms.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            var first = alarms[0];
            Assert.Equal(45.5, first.Temperature);
            Assert.Equal(new[] { 0.4, 0.15, 0.2, 0.2 }, new[] { first.AlarmZoneLeft, first.AlarmZoneTop, first.AlarmZoneWidth, first.AlarmZoneHeight }.Select(v => Math.Round(v, 6)).ToArray());
            lock (requests) Assert.StartsWith("GET /cgi-bin/eventManager.cgi?action=attach&codes=", requests[0]);
        }
    }
}
