using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Bosch plug-in (006 BoschPlugin.cs) loaded by the server's plug-in host: its type, and a channel of it made
    // through the registry as the server makes it, against stand-ins on 127.0.0.1 (DeviceStreamsTests' web camera,
    // DevicePluginChannelTests' RTSP camera, its 554 mapped to the stand-in's port): its video (BoschVideoStream), its
    // inputs and its PTZ (PtzController10, RCP over HTTP). Also BoschStreamSource, the RTSP streams of
    // MacroscopPlugin2.2's Bosch type, against a stand-in RTSP camera.
    [Collection("LogFacade.LogManager")]
    public class BoschPluginTests
    {
        private static readonly Guid Bosch = new Guid(BoschPlugin.DeviceTypeGuid);

        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static ICameraServiceProvider Channel(TcpListener camera, int rtspPort, bool io = false)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bosch", DevTypeId = Bosch, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsPTZ = true, IsIOProcessingOn = io,
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        [Fact]
        public void ServersPluginHostRegistersTheBoschType()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[Bosch];
            Assert.Equal("Bosch CPP(3,4,5,6), CPP-ENC", type.DevTypeBrandName + " " + type.DevTypeModelName);
        }

        // The main stream: H.264 asked as h26x=4, instance 1, on the camera's RTSP port; its key frame handed on.
        [Fact]
        public void ChannelStreamsTheMainH264Instance()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(path => "", new List<string>());
            var cameraService = Channel(camera, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<BoschVideoStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (rtspRequests)
                Assert.Contains("/?h26x=4&inst=1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The inputs stream counts the camera's inputs over RCP at its start, then reads each input's flag by its num (the
        // camera's num n is the stream's input n-1, which the channel's event reports as input n again).
        [Fact]
        public void InputsStreamCountsTheInputsThenRaisesTheirStates()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.Contains("command=0x01db")
                ? "<rcp><num>1</num><result><dec>2</dec></result></rcp>"
                : "<rcp><num>" + path[path.Length - 1] + "</num><result><dec>" + (path.EndsWith("num=1") ? 1 : 0) + "</dec></result></rcp>", requests);
            var cameraService = Channel(camera, 554, true);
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
                Assert.IsType<MideDor.DevCon.Bosch.Alarm.DigitalInputs.Bosch_DigitalInputSubStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", requests.ToArray()));
                lock (events)
                    Assert.Equal(new[] { "1=1", "2=0" }, events.Take(2).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => x));
                lock (requests)
                    Assert.Equal(new[] { "GET /rcp.xml?command=0x01db&type=T_DWORD&direction=READ&num=1 ",
                        "GET /rcp.xml?command=0x01c0&type=F_FLAG&direction=READ&num=1 ", "GET /rcp.xml?command=0x01c0&type=F_FLAG&direction=READ&num=2 " },
                        requests.Take(3).Select(r => r.Substring(0, r.IndexOf("HTTP/", StringComparison.Ordinal))));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                camera.Stop();
            }
        }

        // A continuous move right at half speed: one RCP write of the BiCom command whose payload is the pan/tilt packet,
        // pan byte 0x88 (direction bit, speed 50 of 100 scaled to 8 of 15), tilt and zoom at rest.
        [Fact]
        public void PtzWritesThePanTiltPacketThroughRcp()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "<rcp><result><dec>0</dec></result></rcp>", requests);
            try
            {
                var ptz = ((CameraStreamProvider)Channel(camera, 554)).GetPtzController();
                Assert.IsType<PtzController10>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(50, 0);
                lock (requests)
                    Assert.StartsWith("GET /rcp.xml?command=0x09a5&type=P_OCTET&direction=WRITE&num=1&payload=0x800006011085880000 ", Assert.Single(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        // BoschStreamSource (the RTSP streams of MacroscopPlugin2.2's Bosch type): the main H.264 stream is asked for as
        // /1/h264major on the channel's RTSP port, and its key frame handed on.
        [Fact]
        public void BoschMainH264StreamAsksForTheMajorPathAndHandsOnTheKeyFrame()
        {
            byte[] stapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                var camera = BewardPluginTests.Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>
                    { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } });
                var driver = new BoschStreamSource(camera, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/1/h264major ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }
    }
}
