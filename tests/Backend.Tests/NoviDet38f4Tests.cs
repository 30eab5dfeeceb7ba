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
    // Issues 29-31 (part f4, session 38): the NOVIcam IP-series channel (NoviCamPlugin.cs, 34EBCA38-...) made through the
    // registry starts its MdStream slot, NoviCAM_DetectionSubStream: the camera's RTSP stream of DevicePluginChannelTests'
    // stand-in camera on 127.0.0.1, as Numeric30bTests starts its Caldabex sister.
    [Collection("LogFacade.LogManager")]
    public class NoviDet38f4Tests
    {
        private static readonly Guid IpSeries = new Guid("34EBCA38-B096-4539-91B6-EC05B9FB5733");

        [Fact]
        public void NoviCamIpSeriesDetectionStreamStartsUnderMdStream()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "novicam", DevTypeId = IpSeries, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                cameraService.StartStream(ChannelStreamTypes.MdStream);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MdStream);
                try
                {
                    Assert.IsType<MideDor.DevCon.NoviCAM.Models.Detection.NoviCAM_DetectionSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("PLAY")); }, 10000), string.Join("|", requests.ToArray()));
                    lock (requests)
                    {
                        Assert.Contains("/tcp_live/ch0_0 ", requests.First(r => r.StartsWith("DESCRIBE")));
                        Assert.Contains(requests, r => r.StartsWith("SETUP"));
                    }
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
