using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The GTvs and E-ronix plug-ins (006 MideDor.DevCon.Constructs.cs) loaded by the server's plug-in host, their types
    // registered; a GTvs channel made through the registry as the server makes it plays DevicePluginChannelTests'
    // stand-in RTSP camera (the channel's 554 mapped to its port) on the path it asks of the camera's StreamUri CGI (a
    // stand-in web camera); all on 127.0.0.1. StreamMain plays an E-ronix channel the same way for EronixPluginTests.
    [Collection("LogFacade.LogManager")]
    public class GtvsPluginTests
    {
        private static readonly Guid Gti = new Guid(GtiDevicePlugin.DevTypeGuidText);

        internal static readonly Guid Eronix = new Guid(EronixDevicePlugin.DevTypeGuidText);

        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersBothTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("GTvs GTI-xxxxxx", types[Gti].DevTypeBrandName + " " + types[Gti].DevTypeModelName);
            Assert.Equal("E-ronix EPPN-HDS2030", types[Eronix].DevTypeBrandName + " " + types[Eronix].DevTypeModelName);
        }

        // The main stream of a channel at ip, its 554 mapped to the RTSP camera: its H.264 key frame handed on; gives the
        // DESCRIBE asked.
        internal static string StreamMain(Guid devType, string ip, string driverType)
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = devType, Ip = ip, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.Equal(driverType, driver.GetType().Name); // the driver classes are internal
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) return requests.First(r => r.StartsWith("DESCRIBE"));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // GTvs: the path (with its query) after the host of the StreamUri line the camera answers for Stream=0.
        [Fact]
        public void GtvsChannelStreamsThePathTheCamerasStreamUriNames()
        {
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/media.cgi?submenu=StreamUri&action=View&Channel=0&Stream=0&")
                ? "StreamUri=rtsp://10.1.1.1:554/live/ch0?profile=main\r\n" : "", webRequests);
            try
            {
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch0\?profile=main ",
                    StreamMain(Gti, "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "StreamUriRtspStream"));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
