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
    // The CaldaBex plug-in (CaldabexPlugin.cs, under its own id) loaded by the server's plug-in host: its types, and
    // its Vingtor type's main stream (RtspStreamProvider7 on RtspFrameProviderBase4, its client RtspFrameSource on the
    // built Acumen RTSP source) against stand-in cameras on 127.0.0.1: the web page giving the RTSP listen port, and
    // DevicePluginChannelTests' RTSP camera. Also its PTZ controller (PtzCameraController4) of 006_MideDor/src.
    [Collection("LogFacade.LogManager")]
    public class CaldabexPluginTests
    {
        private static readonly Guid Vingtor = new Guid(CaldabexPlugin.Vc4xxxTypeGuid);

        [Fact]
        public void ServersPluginHostRegistersTheSevenCaldabexTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<CaldabexPlugin>(Assert.Single(registry.Plugins, p => p.Id == new Guid("FE308956-61B0-4EFE-AC3E-39A8D0CEF97E")));
            foreach (var type in new[] { CaldabexPlugin.Vc4xxxTypeGuid + " VC-xxx", CaldabexPlugin.Vc3xxxFamilyTypeGuid + " VC-(3xxx, 5xxx, 6xxx, 8xxx)",
                                         CaldabexPlugin.Vc3xxxAlternativeTypeGuid + " VC-(3xxx, 5xxx, 6xxx, 8xxx) [alternative]",
                                         CaldabexPlugin.Vc540TypeGuid + " VC-(540,530,218,336)", CaldabexPlugin.Vc730TypeGuid + " VC-730",
                                         CaldabexPlugin.Vc7x60TypeGuid + " VC-7x60", CaldabexPlugin.VhvrVnvrTypeGuid + " VHVR-xxx, VNVR-xxx" })
            {
                var devType = registry.DevTypes[new Guid(type.Substring(0, 36))];
                Assert.Equal("CaldaBex " + type.Substring(37), devType.DevTypeBrandName + " " + devType.DevTypeModelName);
            }
        }

        // A Vingtor channel's main stream asks the camera's param.cgi for SERVER.ListenPort, plays /ch1-s1 on that port and
        // hands on the key frame of the interleaved RTP.
        [Fact]
        public void VingtorChannelPlaysTheMainStreamOnTheCamerasListenPort()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/param.cgi?action=list&SERVER.ListenPort", "SERVER.ListenPort=" + rtspPort + "\r\n" }
            }, webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "vingtor", DevTypeId = Vingtor, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspStreamProvider7>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Any(f => f.Frame is Gardalor.Frames.Video.RawH264IFrame); }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.Equal("GET /cgi-bin/param.cgi?action=list&SERVER.ListenPort", webRequests[0]);
                lock (rtspRequests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/ch1-s1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // PtzCameraController4: its Pelco-D commands go to the channel's queue shared through SubStreamExchangePlace.
        [Fact]
        public void PtzCameraController4QueuesThePelcoCommandsForItsChannel()
        {
            var id = Guid.NewGuid();
            var queue = new Basic.Queues.DataQueue<string>(16);
            Basic.Deprecated.SubStreamExchangePlace<Guid, Basic.Queues.DataQueue<string>>.AddIfNotExists(id, queue);
            try
            {
                var ptz = new PtzCameraController4("127.0.0.1", "admin", "admin", id);
                ptz.ContiniousZoomIn(50);
                ptz.ContiniousZoomOut(50);
                ptz.Stop();
                Assert.Equal(new[] { "0xff010020000021", "0xff010040000041", "0xff010000000001&pause=10&cmd=0xff010000000001" },
                    queue.DequeueAll().ToArray());
            }
            finally { Basic.Deprecated.SubStreamExchangePlace<Guid, Basic.Queues.DataQueue<string>>.RemoveIfExists(id); }
        }

        // PtzCameraController4: a Pelco-D frame's last byte is the sum of its address, command and data bytes, also for
        // preset 10 (data 0x0b) and for a diagonal move whose pan and tilt speeds differ (0x15 and 0x07).
        [Fact]
        public void PtzCameraController4ChecksumsMatchThePresetAndSpeedBytes()
        {
            var id = Guid.NewGuid();
            var queue = new Basic.Queues.DataQueue<string>(16);
            Basic.Deprecated.SubStreamExchangePlace<Guid, Basic.Queues.DataQueue<string>>.AddIfNotExists(id, queue);
            try
            {
                var ptz = new PtzCameraController4("127.0.0.1", "admin", "admin", id);
                ptz.SetPresetPosition(10);
                ptz.ContiniousMove(50, 25);
                Assert.Equal(new[] { "0xff010007000b13", "0xff01000a150727" }, queue.DequeueAll().ToArray());
            }
            finally { Basic.Deprecated.SubStreamExchangePlace<Guid, Basic.Queues.DataQueue<string>>.RemoveIfExists(id); }
        }
    }
}
