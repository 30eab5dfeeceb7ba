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
    // The Y-Cam plug-in of 006 (MacroscopPlugin21), registered by the server's plug-in host: a channel of its type
    // started as the server starts it against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class YCamPluginTests
    {
        // A channel of the type started as the server starts its main stream; the first frame's stream and the requests.
        private static List<NewRawFrameEventArgs> Stream(SecChannel chDef, Type driverType, Func<string> requests)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), requests());
                lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // The Y-Cam type (MacroscopPlugin21): a JPEG main stream comes from /stream.jpg on the address's HTTP port
        // (HttpMjpegSubStream), an H.264 one from /live_mpeg4.sdp over RTSP (RtspSubStream.cs, its class renamed
        // LiveMpeg4SdpSubStream beside the built RtspSubStream of another camera).
        [Fact]
        public void YCamChannelStreamsItsJpegMainStreamFromStreamJpg()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.MjpegCamera(jpeg, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("361FFC25-8AC2-493c-BB26-45407FA3FB97"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg }
                }, typeof(HttpMjpegSubStream), () => { lock (requests) return string.Join("|", requests); });
                lock (frames)
                {
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /stream.jpg ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void YCamChannelStreamsItsH264MainStreamOverRtsp()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("361FFC25-8AC2-493c-BB26-45407FA3FB97"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                }, typeof(LiveMpeg4SdpSubStream), () => { lock (requests) return string.Join("|", requests); });
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live_mpeg4\.sdp ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
