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
    // Issues 24, 29-31 (part devPlug20, session 20): the Amatek plug-in (006 IpDevPluginClass.cs) loaded by the server's
    // plug-in host; a channel of its PTZ type made through the registry as the server makes it: its main stream
    // (VideoSubStreamSource) from DevicePluginChannelTests' RTSP camera, its camera motion (OnvifAlarmStream over the
    // shared OnvifClient2) from Dev24vTests' ONVIF camera; the Linksys plug-in's (006 LinksysPlugin.cs) MJPEG channel from
    // Dev24jTests' HTTP camera; all on 127.0.0.1 (ports 0).
    [Collection("LogFacade.LogManager")]
    public class DevPlug20Tests
    {
        private static readonly Guid AmatekAc = new Guid("134E7537-6576-406F-83E3-499D3D4F6220");
        private static readonly Guid AmatekPtz = new Guid("BF05B186-F808-429C-ABA7-D52CD454DB9D");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // A PTZ-type channel at the ONVIF camera's address (its port as the type's ONVIF port 80, the RTSP camera's as 554;
        // the camera's detector on for the detector stream), the server's stream started; until holds once frames or events
        // came.
        private static void RunPtzChannel(ChannelStreamTypes serverStream, Func<List<NewRawFrameEventArgs>, List<RawEvent>, bool> until,
            List<string> onvifRequests, List<string> rtspRequests, out CameraStreamBase driver)
        {
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = Dev24vTests.OnvifCamera(onvifRequests, Dev24vTests.MotionAnswers, 0);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ptz", DevTypeId = AmatekPtz, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsCamMDEnabled = serverStream == ChannelStreamTypes.MdStream,
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) },
                    { 80, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            var events = new List<RawEvent>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, args) => { lock (events) events.Add(args.Event); };
            cameraService.StartStream(serverStream);
            driver = ((CameraStreamProvider)cameraService).GetStream(serverStream == ChannelStreamTypes.SubStreamA ? ChannelStreamTypes.Primary : serverStream);
            try
            {
                bool came = SpinWait.SpinUntil(() => { lock (frames) lock (events) return until(frames, events); }, 15000);
                lock (onvifRequests) lock (rtspRequests)
                    Assert.True(came, string.Join("|", onvifRequests.Select(r => r.Split(' ')[0]).Concat(rtspRequests)));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
        }

        // The host registers both Amatek types; the PTZ type's main stream asks the camera's /1/h264major and hands the
        // H.264 key frame to the server's main stream.
        [Fact]
        public void AmatekPtzChannelStreamsItsMajorH264Path()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Amatek AC-(IDxxx, ISxxx)", types[AmatekAc].DevTypeBrandName + " " + types[AmatekAc].DevTypeModelName);
            Assert.Equal("Amatek PTZ", types[AmatekPtz].DevTypeBrandName + " " + types[AmatekPtz].DevTypeModelName);

            var rtspRequests = new List<string>();
            List<NewRawFrameEventArgs> seen = null;
            CameraStreamBase driver;
            RunPtzChannel(ChannelStreamTypes.SubStreamA, (frames, events) => (seen = frames).Count > 0, new List<string>(), rtspRequests, out driver);
            Assert.Equal("VideoSubStreamSource", driver.GetType().Name);
            lock (seen)
            {
                Assert.Equal(ChannelStreamTypes.SubStreamA, seen[0].StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(seen[0].Frame);
            }
            lock (rtspRequests)
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/1/h264major ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The camera's motion detector (the server's MdStream) is OnvifAlarmStream: it subscribes to the camera's pull
        // point, pulls with the plug-in's PT14S, and the camera's motion reaches the service.
        [Fact]
        public void AmatekPtzChannelTakesTheCamerasMotionFromItsPullPoint()
        {
            var onvifRequests = new List<string>();
            CameraStreamBase driver;
            RunPtzChannel(ChannelStreamTypes.MdStream, (frames, events) => events.OfType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>().Any(),
                onvifRequests, new List<string>(), out driver);
            Assert.Equal("OnvifAlarmStream", driver.GetType().Name);
            lock (onvifRequests)
            {
                Assert.Contains(onvifRequests, r => r.StartsWith("CreatePullPointSubscription ") && r.Contains(">PT600S<"));
                Assert.Contains(onvifRequests, r => r.StartsWith("PullMessages ") && r.Contains(">PT14S<"));
            }
        }

        // The Linksys WVC80N type (006 LinksysPlugin.cs) registered by the host; its MJPEG channel's main stream
        // (MjpegCgiStream) asks the camera for /img/mjpeg.cgi?Speed=30 and hands each JPEG part of the multipart answer on.
        [Fact]
        public void LinksysMjpegChannelStreamsTheCgiPictures()
        {
            var linksys = new Guid("0E5FF61C-5491-4FCE-8563-550D1708958C");
            Assert.Equal("Linksys WVC80N", PluginFactory.GetDeviceRegistry().DevTypes[linksys].DevTypeBrandName + " " + PluginFactory.GetDeviceRegistry().DevTypes[linksys].DevTypeModelName);

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 };
            var part = System.Text.Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n")
                .Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
            var requests = new List<string>();
            var camera = Dev24jTests.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part, new[] { "GET /img/mjpeg.cgi?Speed=30 HTTP/1.1" });
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "wvc", DevTypeId = linksys, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                bool came = SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 15000);
                lock (requests)
                    Assert.True(came, string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            Assert.Equal("MjpegCgiStream", driver.GetType().Name);
            lock (frames)
            {
                Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                var data = frames[0].Frame.UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
            }
        }
    }
}
