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
    // Issue 29: the camera plug-ins of 006's top-level files (digits and A to F), loaded by the server's plug-in host,
    // and a driver of each protocol family streaming from a stand-in camera on 127.0.0.1 through a channel of its type.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class MideDorPluginsAtoFTests
    {
        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";

        private static readonly byte[] Mpeg4Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        // A channel of the type whose main stream (the server's SubStreamA) has the given format, its ports as saved.
        private static ICameraServiceProvider Channel(Guid deviceType, VideoStreamFormats format, Dictionary<int, int> ports)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = deviceType, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format },
                ExternalNetworkPorts = ports.ToDictionary(p => p.Key, p => new ExternalNetworkPortInfo(p.Value, true))
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // Starts the server's main stream and waits for its first frame from the camera.
        private static NewRawFrameEventArgs FirstMainFrame(ICameraServiceProvider cameraService, out CameraStreamBase driver)
        {
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
            lock (frames) return frames[0];
        }

        [Fact]
        public void ServersPluginHostRegistersTheTypesOfThePlugins()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var expected = new Dictionary<string, string>
            {
                { "5BB19BCD-223B-4AF9-99D6-DF11F8743598", "NESS Cameras" },
                { "D827694F-8627-4E47-BBC6-CA668BF7A151", "AK Technology AK-series " },
                { "8BA2B67E-0F43-47F8-BE05-73EE9CCB039C", "AXX JASxxx, LIRDxxx, LBFxxx, LBDxxx" },
                { "2B21342C-B656-4CB4-BCE5-12E4DFE5EF62", "Anfrax AFX-IP-xxx xxx (xxx)" },
            };
            foreach (var type in expected)
            {
                var info = types[new Guid(type.Key)];
                Assert.Equal(type.Value, info.DevTypeBrandName + " " + info.DevTypeModelName);
            }
        }

        // RTSP: the AK Technology type's AkSubStream asks for /0 for the main stream, on the RTSP port saved with the
        // channel, and hands the camera's H.264 key frame to the server's main stream.
        [Fact]
        public void AkTechnologyChannelStreamsTheRtspCamerasMainStream()
        {
            var keyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, requests, keyFrame.Skip(4).Take(21).ToArray(),
                keyFrame.Skip(29).Take(4).ToArray(), keyFrame.Skip(36).ToArray());
            var cameraService = Channel(new Guid("D827694F-8627-4E47-BBC6-CA668BF7A151"), VideoStreamFormats.H264,
                new Dictionary<int, int> { { 554, ((IPEndPoint)camera.LocalEndpoint).Port } });
            CameraStreamBase driver = null;
            try
            {
                var frame = FirstMainFrame(cameraService, out driver);
                Assert.Equal("AkSubStream", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
