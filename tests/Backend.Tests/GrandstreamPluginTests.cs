using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Grandstream plug-in loaded by the server's plug-in host: channels of its type made through the registry as
    // the server makes them, its H.264 driver streaming from a stand-in RTSP camera and its relay stream polling a
    // stand-in web camera, both on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class GrandstreamPluginTests
    {
        // RTSP: the Grandstream type's H.264 driver (StreamWithTrackInfo) asks a single-channel camera for /0 and hands
        // its key frame to the server's main stream.
        [Fact]
        public void GrandstreamChannelStreamsTheRtspCamerasH264()
        {
            var keyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspUnitsCamera(sdp, requests, keyFrame.Skip(4).Take(21).ToArray(),
                keyFrame.Skip(29).Take(4).ToArray(), keyFrame.Skip(36).ToArray());
            var cameraService = DevicePluginChannelTests.Channel(new Guid("9CB0B0DC-396D-489A-BF01-CCE7FA9AFE61"), VideoStreamFormats.H264,
                new Dictionary<int, int> { { 554, ((IPEndPoint)camera.LocalEndpoint).Port } });
            CameraStreamBase driver = null;
            try
            {
                var frame = DevicePluginChannelTests.FirstMainFrame(cameraService, out driver);
                Assert.IsType<StreamWithTrackInfo>(driver);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The Grandstream type's relay stream (AlarmInputStream, the channel's inputs) polls the camera's
        // /goform/device?cmd=get page and raises each relay's state as an input.
        [Fact]
        public void GrandstreamInputStreamPollsTheCamerasRelays()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera((line, body) => "channel=1\r\nalarmin.status=1\r\nchannel=2\r\nalarmin.status=0\r\n", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "io", DevTypeId = new Guid("9CB0B0DC-396D-489A-BF01-CCE7FA9AFE61"),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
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
                Assert.IsType<AlarmInputStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000));
                lock (events)
                    Assert.Equal(new[] { "2=1", "3=0" }, events.Take(2).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => x));
                lock (requests) Assert.StartsWith("GET /goform/device?cmd=get ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                camera.Stop();
            }
        }
    }
}
