using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Logipix plug-in (LogipixPlugin) loaded by the server's plug-in host: channels of its type made through the
    // registry as the server makes them, the main stream playing DevicePluginChannelTests' stand-in RTSP camera on the
    // path a stand-in web camera names, the inputs stream polling a stand-in web camera; all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class LogipixPluginTests
    {
        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The Logipix type (LogipixPlugin): its main stream (RtspSubStream2, on the built RtspFrameProvider) takes its path
        // from the camera's first RTSP Accessname (the built CameraConfig's param.cgi query), then plays it on the RTSP port.
        [Fact]
        public void LogipixChannelPlaysThePathTheCameraNames()
        {
            var logipix = new Guid("2510E78E-47A8-47CF-9C16-6A801C29292D");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Logipix LPIX2-series", registry.DevTypes[logipix].DevTypeBrandName + " " + registry.DevTypes[logipix].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var web = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/admin/param.cgi")
                ? "root.Network.RTSP.Stream1.Accessname=live.sdp\r\nroot.Network.RTSP.Stream2.Accessname=live2.sdp\r\n" : "", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "logipix", DevTypeId = logipix, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspSubStream2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP ", webRequests[0]);
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The Logipix type's inputs stream (Beward_BD_IO_SubStream = the built DigitalInputMonitor2) takes the first answer
        // of the camera's input.cgi as the inputs' state and raises an input whose value changes in a later answer.
        [Fact]
        public void LogipixInputsStreamRaisesTheInputTheCameraChanges()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "input1=0\r\n" : "input1=1\r\n"; }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "logipix-io", DevTypeId = new Guid("2510E78E-47A8-47CF-9C16-6A801C29292D"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (events) events.Add(input);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.IsType<DigitalInputMonitor2>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events) Assert.Equal("1=1", events[0].InputNumber + "=" + events[0].Level);
                    lock (requests) Assert.StartsWith("GET /cgi-bin/io/input.cgi?check=1 ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // An input that the camera reports going from 1 to 0 is raised at the level the camera read, 0.
        [Fact]
        public void LogipixInputsStreamRaisesTheInputAtTheLevelTheCameraReads()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "input1=1\r\n" : "input1=0\r\n"; }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "logipix-io", DevTypeId = new Guid("2510E78E-47A8-47CF-9C16-6A801C29292D"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (events) events.Add(input);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events) Assert.Equal("1=0", events[0].InputNumber + "=" + events[0].Level);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
