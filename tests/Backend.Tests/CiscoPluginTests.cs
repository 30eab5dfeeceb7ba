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
    // The Cisco plug-in (CiscoCameraPlugin) loaded by the server's plug-in host: its three types; a CIVS-IPC-2935
    // channel's alternative stream (its CiscoRtspStreamProvider, an alias of the vendor's SavStreamProvider) made
    // through the registry as the server makes it, against DevicePluginChannelTests' RTSP camera (its 554 mapped to the
    // stand-in's port); the 2935's PTZ against a stand-in web camera. All on 127.0.0.1. StreamKeyFrame, StapA and Sdp
    // serve IdisPluginTests too.
    [Collection("LogFacade.LogManager")]
    public class CiscoPluginTests
    {
        private static readonly Guid Civs2935 = new Guid("B576AEE7-689E-4699-8D6F-2ECB1380106E");

        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheThreeCiscoTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "Cisco CIVS-IPC-xxxxx", "Cisco CIVS-IPC-3421V", "Cisco CIVS-IPC-2935" },
                new[] { "A79A3CED-8AC6-487B-A193-0AEFC29CC02A", "E4F9E6DD-0F2F-49CB-ACA6-DE763F7D7035", "B576AEE7-689E-4699-8D6F-2ECB1380106E" }
                    .Select(id => types[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));
        }

        // A channel of the type started as the server starts the stream: the driver made for it, after its first frame
        // (an H.264 key frame under the server's stream) came.
        internal static CameraStreamBase StreamKeyFrame(SecChannel chDef, ChannelStreamTypes serverStream, ChannelStreamTypes deviceStream, Func<string> seen)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(serverStream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(deviceStream);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), seen());
                lock (frames)
                {
                    Assert.Equal(serverStream, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                return driver;
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
        }

        // With two sub-stream sets the 2935's alternative stream is its RTSP provider too: the "2" H.264 path, no sound.
        [Fact]
        public void Civs2935ChannelStreamsItsAlternativeH264Path()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                StreamKeyFrame(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cisco", DevTypeId = Civs2935, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }, UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.H264 }
                }, ChannelStreamTypes.SubStreamB, ChannelStreamTypes.ExtraStream, () => { lock (requests) return string.Join("|", requests); });
                lock (requests) Assert.Contains("/img/h264video2.sav ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // The Cisco CIVS-IPC-2935 (no file gives its PTZ commands): the built HTTP com/ptz.cgi PTZ, a move and its stop.
        [Fact]
        public void CiscoPtzMovesAndStopsThroughThePtzCgi()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var ptz = SigmaPluginTests.Channel(CiscoCameraPlugin.Civs2935TypeGuid, camera, VideoStreamFormats.H264).GetPtzController();
                ptz.Reinitialization();
                ptz.ContiniousMove(30, -20);
                ptz.Stop();
                Assert.Equal(new[] { "GET /cgi-bin/com/ptz.cgi?continuouspantiltmove=30,-20", "GET /cgi-bin/com/ptz.cgi?continuouspantiltmove=0,0" },
                    SigmaPluginTests.Lines(requests));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
