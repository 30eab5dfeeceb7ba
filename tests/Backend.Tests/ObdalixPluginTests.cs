using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Obdalix plug-in (MacroscopPlugin33, IPC-6049/IPC-7061) loaded by the server's plug-in host; an IPC-6049
    // channel's streams made through the registry as the server makes them, played by the type's RTSP drivers
    // (PrimarySecondaryFrameProvider for MPEG-4, IndexedCameraFrameProvider for MJPEG, on RtspFrameSourceBase) from
    // DevicePluginChannelTests' stand-in RTSP camera on 127.0.0.1 (its 554 mapped to the stand-in's port); the
    // IPC-7061's MJPEG stream from DeviceStreamsTests' web cameras.
    [Collection("LogFacade.LogManager")]
    public class ObdalixPluginTests
    {
        private static readonly Guid Ipc6049 = new Guid(MacroscopPlugin33.Ipc6049TypeId);

        private static Dictionary<int, ExternalNetworkPortInfo> RtspPort(System.Net.Sockets.TcpListener camera)
        {
            return new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } };
        }

        // The host registers both Obdalix types; an MPEG-4 channel's main stream plays /0 and hands on the key frame that
        // follows the camera's 4-byte header in each packet's payload.
        [Fact]
        public void Ipc6049ChannelPlaysTheMainMpeg4Stream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Obdalix IPC-6049", registry.DevTypes[Ipc6049].DevTypeBrandName + " " + registry.DevTypes[Ipc6049].DevTypeModelName);
            Assert.Equal("IPC-7061", registry.DevTypes[new Guid(MacroscopPlugin33.Ipc7061TypeId)].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.MPEG4, VideoStreamFormats.MJPEG }.OrderBy(f => f), registry.RtfrReferences[Ipc6049].Keys.OrderBy(f => f));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var packet = new byte[] { 0x0A, 0x0B, 0x0C, 0x0D, 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, packet, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ipc6049", DevTypeId = Ipc6049, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                    ExternalNetworkPorts = RtspPort(camera)
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<PrimarySecondaryFrameProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // An MJPEG channel's alternative stream plays /2 and hands on the JPEG picture of the RTP packets (RFC 2435).
        [Fact]
        public void Ipc6049ChannelPlaysTheAlternativeMjpegStream()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, picture, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ipc6049", DevTypeId = Ipc6049, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
                    UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG },
                    ExternalNetworkPorts = RtspPort(camera)
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                try
                {
                    Assert.IsType<IndexedCameraFrameProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/2 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The IPC-7061 (the SimpleIP family's camera under the Obdalix brand): an MJPEG channel's main stream is the
        // built SimpleIpCameraStream, which asks the camera's /content/advc.asp for its serverport (DeviceStreamsTests' web
        // cameras) and hands on the picture read there.
        [Fact]
        public void Ipc7061ChannelStreamsFromTheServerPortItsPageGives()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
            var streamRequests = new List<string>();
            var media = StandInCameras.HttpCamera(path => part.Concat(jpeg).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray(), streamRequests);
            var pageRequests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path == "/content/advc.asp"
                ? "var rtspport = 554;\r\nvar serverport = " + ((IPEndPoint)media.LocalEndpoint).Port + ";\r\n" : "", pageRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ipc7061", DevTypeId = new Guid(MacroscopPlugin33.Ipc7061TypeId),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MideDor.SimpleIpCameraStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", pageRequests.ToArray()) + "|" + string.Join("|", streamRequests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (pageRequests) Assert.StartsWith("GET /content/advc.asp ", pageRequests[0]);
            }
            finally
            {
                web.Stop();
                media.Stop();
            }
        }
    }
}
