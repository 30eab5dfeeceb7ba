using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug52, session 22): the MicroDigital plug-in (MicroDigitalPlugin; since part microdigital33 its fuller version NetworkCameraPlugin) loaded by the server's
    // plug-in host; an MDC L channel made through the registry as the server makes it, its JPEG stream
    // (RtspMultiFormatSource) playing from a stand-in RTSP camera on 127.0.0.1 (DevicePluginChannelTests' camera).
    [Collection("LogFacade.LogManager")]
    public class DevPlug52Tests
    {
        private static readonly Guid LSeries = new Guid("51272683-D7BA-4D19-B870-1127019E8666");

        [Fact]
        public void ServersPluginHostRegistersTheMicroDigitalTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "MDC-ixxxx, MDS-ixx, MDR-ivsxx, ixxxx", "MDC L Series", "MDC N Series", "MDR AH-xx590" },
                new[] { "AC3FF189-D190-40B0-AF4E-97EC190C326A", "51272683-D7BA-4D19-B870-1127019E8666",
                    "839E55C9-0B24-4210-BEB1-4621FB5AF3CE", "BE955966-5557-4F6C-B6D6-6A8A3631E210" }
                .Select(id => types[new Guid(id)].DevTypeModelName));
            Assert.Equal("MicroDigital", types[LSeries].DevTypeBrandName);
            var rtspPort = types[new Guid("BE955966-5557-4F6C-B6D6-6A8A3631E210")].ExternalNetworkPortDescriptors.Single();
            Assert.Equal(new object[] { 554, 5445, NetworkPortType.Rtsp }, new object[] { rtspPort.PortKey, rtspPort.DefaultPortValue, rtspPort.PortType });
        }

        // MDC L with the JPEG format: RtspMultiFormatSource plays /jpeg over RTSP (TCP) on the channel's RTSP port.
        [Fact]
        public void LSeriesChannelStreamsTheJpegPictureFromTheCamerasRtspPort()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, picture, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = LSeries, Ip = "127.0.0.1", Login = "root", Password = "root",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<RtspMultiFormatSource>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/jpeg ", requests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
