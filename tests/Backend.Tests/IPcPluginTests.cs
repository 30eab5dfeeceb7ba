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
    // The IPc plug-in (MacroscopPlugin3) loaded by the server's plug-in host; channels of its types made through the
    // registry as the server makes them: an IPc-09's MJPEG stream from a stand-in web camera and RombPluginTests'
    // stand-in data port, an IPc-3300's H.264 stream from DevicePluginChannelTests' stand-in RTSP camera (its 554
    // mapped to the stand-in's port), all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class IPcPluginTests
    {
        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The IPc plug-in (MacroscopPlugin3): an MJPEG IPc-09 channel (MjpegStreamProvider2 on the built B-series session
        // CameraStreamClient2) reads the data port off the camera's page, logs in there in two steps and hands on the JPEG
        // of the first packet, from RombPluginTests' stand-in data port on 127.0.0.1.
        [Fact]
        public void IpcChannelLogsInOnThePortOfItsPageAndStreamsItsPicture()
        {
            var ipc09 = new Guid("87DBA880-2068-4F78-83D1-60999C5F295F");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("IPc IPc-09", registry.DevTypes[ipc09].DevTypeBrandName + " " + registry.DevTypes[ipc09].DevTypeModelName);

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var logins = new List<int>();
            var requests = new List<string>();
            var data = RombPluginTests.DataPort(jpeg, logins);
            int dataPort = ((IPEndPoint)data.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => path == "/"
                ? "<script>\r\ndocument.fmlogin.port.options[0]=new Option('" + dataPort + "','" + dataPort + "');\r\n</script>\r\n" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ipc", DevTypeId = ipc09, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MjpegStreamProvider2>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    var picture = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame).UndecodedRefData;
                    Assert.Equal(jpeg, picture.Buffer.Skip(picture.Offset).Take(picture.Length).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                data.Stop();
                camera.Stop();
            }
            lock (logins) Assert.Equal(new[] { 0, 1 }, logins);
        }

        // The IPc-3300 (MacroscopPlugin3): its H.264 main stream (RtspStreamProvider3, on the built RtspFrameProvider) plays
        // the camera's /cam/realmonitor channel 1, subtype 0, on the RTSP port 554 (mapped to the stand-in's port).
        [Fact]
        public void Ipc3300ChannelPlaysTheRealmonitorStreamOnTheRtspPort()
        {
            var ipc3300 = new Guid("DEB60C3C-92F6-42AB-AFDC-218BAC85E357");
            var registry = PluginFactory.GetDeviceRegistry();
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ipc3300", DevTypeId = ipc3300, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspStreamProvider3>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Contains("/cam/realmonitor?channel=1&subtype=0 ", requests.First(r => r.StartsWith("DESCRIBE")));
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
    }
}
