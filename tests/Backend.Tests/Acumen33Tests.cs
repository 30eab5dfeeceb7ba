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
    // Issues 29-31 (part acumen33, session 33): the Acumen plug-in (CameraDevicePlugin2: Ai-ICxx, Ai-IC59, AiP-Y, AiP-A)
    // loaded by the server's plug-in host under its own id; channels made through the registry as the server makes them,
    // each stream played by the type's driver against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Acumen33Tests
    {
        private static readonly Guid AipY = new Guid(CameraDevicePlugin2.AipYDeviceTypeGuid);
        private static readonly Guid AipA = new Guid(CameraDevicePlugin2.AipADeviceTypeGuid);

        private static ICameraServiceProvider Channel(Guid type, int webPort, VideoStreamFormats format)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "acumen", DevTypeId = type, Ip = "127.0.0.1:" + webPort, Login = "admin", Password = "secret",
                IsCamMDEnabled = true, IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            });
        }

        // The host registers the four Acumen types; an AiP-A MJPEG channel's main stream is JpegStreamProvider: the first
        // JPEG profile of the camera's /getstreaming list, played on http.asp's old_spook_port, the picture handed on.
        [Fact]
        public void AipAChannelPlaysTheFirstJpegProfileOnTheSpookPort()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "Acumen Ai-IC59", "Acumen Ai-ICxx", "Acumen AiP-(Yxxx, Ixxx)" },
                new[] { CameraDevicePlugin2.Ic59DeviceTypeGuid, CameraDevicePlugin2.IcxxDeviceTypeGuid, CameraDevicePlugin2.AipYDeviceTypeGuid }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName).ToArray());
            Assert.Equal(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264 }.OrderBy(f => f), registry.RtfrReferences[AipA].Keys.OrderBy(f => f));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, rtspRequests);
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => path.StartsWith("/http.asp")
                ? "var old_spook_port = Number(" + ((IPEndPoint)rtsp.LocalEndpoint).Port + ");\r\n"
                : "profilename=H264720P\r\nprofilename=JPEG480P\r\nprofilename=JPEGCIF\r\n", webRequests);
            try
            {
                var cameraService = Channel(AipA, ((IPEndPoint)web.LocalEndpoint).Port, VideoStreamFormats.MJPEG);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<JpegStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/rtspjpeg480p ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                web.Stop();
                rtsp.Stop();
            }
        }

        // The camera's /getalarmmotion: a multipart stream whose every part (text, between "--myboundary" lines) is `part`.
        private static TcpListener AlarmMotionCamera(string part, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var net = client.GetStream())
                    {
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)net.ReadByte());
                        lock (requests) requests.Add(head.ToString());
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                        net.Write(bytes, 0, bytes.Length);
                        bytes = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: text/plain\r\nContent-Length: " + part.Length + "\r\n\r\n" + part + "\r\n");
                        while (true)
                        {
                            net.Write(bytes, 0, bytes.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the stream hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // An AiP-Y channel's camera motion detection (DetectionDataProvider) and alarm inputs (AlarmMotionProvider) both
        // read the camera's /getalarmmotion parts: "motion" 1 is motion over the frame, "alarm" 1 input 1 on.
        [Theory]
        [InlineData("MdStream", "alarm=0;motion=1", "DetectionDataProvider")]
        [InlineData("IO", "alarm=1;motion=0", "AlarmMotionProvider")]
        public void AipYAlarmMotionStreamRaisesTheCameraEvent(string slot, string part, string driverName)
        {
            var requests = new List<string>();
            var camera = AlarmMotionCamera(part, requests);
            try
            {
                var cameraService = Channel(AipY, ((IPEndPoint)camera.LocalEndpoint).Port, VideoStreamFormats.H264);
                var events = new List<RawEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) => { lock (events) events.Add(e.Event); };
                var streamType = (ChannelStreamTypes)Enum.Parse(typeof(ChannelStreamTypes), slot);
                cameraService.StartStream(streamType);
                var stream = ((CameraStreamProvider)cameraService).GetStream(streamType);
                try
                {
                    Assert.Equal(driverName, stream.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        lock (events)
                            return events.OfType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>().Any()
                                || events.OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Any(e => e.InputNumber == 1 && e.Level == 1);
                    }, 10000), string.Join("|", requests.ToArray()));
                    lock (events)
                        Assert.Equal(slot == "IO", events.OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Any());
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
                lock (requests) Assert.StartsWith("GET /getalarmmotion ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Ai-IC types' data-channel drivers: an Ai-ICxx MPEG-4 channel (FrameDecodingCameraStream, joined to
        // RawDataCameraStream) and an Ai-IC59 H.264 channel (the built HttpPortDiscoveryStream, as the Ai-ICxx's H.264)
        // learn their ports from ServerInfo.cgi, log in on the data channel and hand on the key frame of the RTSP stream.
        [Theory]
        [InlineData(CameraDevicePlugin2.IcxxDeviceTypeGuid, VideoStreamFormats.Mpeg4, "JPEG", typeof(MideDor.RawDataCameraStream), typeof(Gardalor.Frames.Video.RawMJPEGFrame))]
        [InlineData(CameraDevicePlugin2.Ic59DeviceTypeGuid, VideoStreamFormats.H264, "H264", typeof(MideDor.HttpPortDiscoveryStream), typeof(Gardalor.Frames.Video.RawH264IFrame))]
        public void AiIcChannelStreamsOverTheDataChannelPorts(string type, VideoStreamFormats format, string codec, Type driverType, Type frameType)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 " + codec + "/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var payload = codec == "H264" ? new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }
                : new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x04, 0x01, 0x02, 0xFF, 0xD9 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, payload, rtspRequests);
            var data = Dev24mTests.DataChannel();
            var pages = new Dictionary<string, string> { { "/cgi-bin/ServerInfo.cgi", "cam;1;" + ((IPEndPoint)rtsp.LocalEndpoint).Port + ";" + ((IPEndPoint)data.LocalEndpoint).Port } };
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                var cameraService = Channel(new Guid(type), ((IPEndPoint)web.LocalEndpoint).Port, format);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType(driverType, driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType(frameType, frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                data.Stop();
                web.Stop();
            }
        }
    }
}
