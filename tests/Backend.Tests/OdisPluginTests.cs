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
    // The ODIS plug-in (MacroscopPlugin32) loaded by the server's plug-in host; its WDR type's main stream (the built
    // Beward RTSP stream RtspStreamProviderPrimary) made through the registry as the server makes it: the RTSP port
    // asked of DeviceStreamsTests' stand-in web camera (/cgi-bin/rtsp_cgi), the video from DevicePluginChannelTests'
    // stand-in RTSP camera on that port; and its IO stream (Beward_BSeries_AlarmSubStream, on
    // CameraStreaming.InputAlarmSubStream) reading a stand-in's input states, all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class OdisPluginTests
    {
        private static readonly Guid Wdr = new Guid(MacroscopPlugin32.WdrModelGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheOdisCameras()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("ODIS OD-(D,W)IP1xHDV-WDR", types[Wdr].DevTypeBrandName + " " + types[Wdr].DevTypeModelName);
            Assert.Equal("OD-PTZIP717HD18X", types[new Guid(MacroscopPlugin32.PtzModelGuid)].DevTypeModelName);
            Assert.Equal("OD-BIPxxxx, OD-WIPxxxx, OD-DIPxxxx", types[new Guid(MacroscopPlugin32.BulletModelGuid)].DevTypeModelName);
        }

        // The main stream asks the camera's RTSP port of /cgi-bin/rtsp_cgi, then plays /av0_0 there and hands on its key frame.
        [Fact]
        public void WdrChannelStreamsTheCamerasFirstRtspStream()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/rtsp_cgi")
                ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "odis", DevTypeId = Wdr, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<RtspStreamProviderPrimary>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (webRequests) Assert.StartsWith("GET /cgi-bin/rtsp_cgi?action=get&user=admin&pwd=secret ", webRequests[0]);
            lock (rtspRequests)
                Assert.Contains("/av0_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The WDR type's IO stream: with input processing on it counts the camera's inputs, asks their states and reports
        // each (numbered from 0 in the answer's order, from 1 as the server's inputs) as the server's input signal.
        [Fact]
        public void AlarmStreamReportsTheCamerasInputStates()
        {
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/admin/param.cgi?action=list&group=Input", "NbrOfInputs=2\r\n" },
                { "/cgi-bin/io/input.cgi?checkactive=1,2", "input1=0\r\ninput2=1\r\n" }
            }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Wdr, false, false, false, false,
                    "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new CameraStreaming.InputAlarmSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                driver.EventReceived += (sender, args) =>
                {
                    var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (ev != null) lock (events) events.Add(ev);
                };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 1; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events)
                    {
                        Assert.Equal(new[] { "1:0", "2:1" }, events.Take(2).Select(e => e.InputNumber + ":" + e.Level));
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                {
                    Assert.Equal("GET /cgi-bin/admin/param.cgi?action=list&group=Input", requests[0]);
                    Assert.Equal("GET /cgi-bin/io/input.cgi?checkactive=1,2", requests[1]);
                }
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
