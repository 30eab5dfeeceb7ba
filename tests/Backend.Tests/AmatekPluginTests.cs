using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Amatek plug-in (006 IpDevPluginClass.cs) loaded by the server's plug-in host; a channel of its PTZ type made
    // through the registry as the server makes it: its main stream (VideoSubStreamSource) from DevicePluginChannelTests'
    // RTSP camera, its camera motion (OnvifAlarmStream over the shared OnvifClient2) from OnvifPluginTests' ONVIF camera;
    // and the plug-in's MJPEG stream (MjpegStream2), made as the plug-in makes it, against a stand-in HTTP camera. All on
    // 127.0.0.1 (ports 0).
    [Collection("LogFacade.LogManager")]
    public class AmatekPluginTests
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
            var camera = OnvifPluginTests.OnvifCamera(onvifRequests, OnvifPluginTests.MotionAnswers, 0);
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

        // Two channels at one camera share its OnvifAlarmStream client; when one channel stops, the other keeps taking the
        // camera's motion from the pull point.
        [Fact]
        public void AmatekPtzChannelKeepsTheCamerasMotionWhenAnotherChannelOfTheCameraStops()
        {
            var onvifRequests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(onvifRequests, OnvifPluginTests.MotionAnswers, 0);
            var services = new List<ICameraServiceProvider>();
            var eventsOf = new List<List<RawEvent>>();
            var drivers = new List<CameraStreamBase>();
            IpDevicesCommon.SystemStarted = true;
            try
            {
                for (int i = 0; i < 2; i++)
                {
                    var chDef = new SecChannel
                    {
                        Id = Guid.NewGuid(), Name = "ptz" + i, DevTypeId = AmatekPtz, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                        Login = "admin", Password = "secret", IsCamMDEnabled = true,
                        ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 80, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                        MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                    };
                    var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                    var events = new List<RawEvent>();
                    ((CameraStreamProvider)cameraService).NewRawEvent += (sender, args) => { lock (events) events.Add(args.Event); };
                    services.Add(cameraService);
                    eventsOf.Add(events);
                    cameraService.StartStream(ChannelStreamTypes.MdStream);
                    drivers.Add(((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.MdStream));
                }
                Func<List<RawEvent>, bool> moved = events => { lock (events) return events.OfType<MotionDetectedDeviceEvent>().Any(); };
                Assert.True(SpinWait.SpinUntil(() => moved(eventsOf[0]) && moved(eventsOf[1]), 15000));

                LiveStreamStop.Await(services[0].Release, drivers[0]);
                services.RemoveAt(0);
                drivers.RemoveAt(0);
                lock (eventsOf[1]) eventsOf[1].Clear();
                Assert.True(SpinWait.SpinUntil(() => moved(eventsOf[1]), 10000));
            }
            finally
            {
                for (int i = 0; i < services.Count; i++)
                    LiveStreamStop.Await(services[i].Release, drivers[i]);
                camera.Stop();
            }
        }

        // MjpegStream2 (the MJPEG stream of IpDevPluginClass): one picture a request from /jpgmulreq, each under the
        // stream's own key, handed on as a video frame.
        [Fact]
        public void MjpegStream2ReadsOnePictureARequest()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var camera = StandInCameras.HttpCamera(path => jpeg, requests);
            var stream = new MjpegStream2(DeviceStreamsTests.CameraWithPorts(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                lock (requests)
                {
                    Assert.Matches(@"^GET /jpgmulreq/1/image\.jpg\?key=\d+&lq= ", requests[0]);
                    Assert.Equal(requests[0].Split(' ')[1], requests[1].Split(' ')[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }
    }
}
