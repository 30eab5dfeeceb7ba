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
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The 3S plug-in (ThreeSDevicePlugin, N10xx) loaded by the server's plug-in host; an N10xx channel made through the
    // registry as the server makes it, its drivers (H264MotionStreamSource, MjpegStreamSource on 003's RtspFrameProvider)
    // reading the RTSP port off a stand-in web camera's param.cgi and playing DevicePluginChannelTests' stand-in RTSP
    // camera there, and its inputs stream (ThreeS_IOSubStream) polling the web camera; the plug-in's relay output
    // controller of 006_MideDor/src made directly, against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ThreeSPluginTests
    {
        private static readonly Guid N10xx = new Guid(ThreeSDevicePlugin.DeviceTypeGuidText);

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static List<NewRawFrameEventArgs> Play(VideoStreamFormats format, string sdp, byte[] payload, Type driverType, List<string> rtspRequests, List<string> webRequests)
        {
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, payload, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var web = StandInCameras.HttpCamera(path => path == "/param.cgi?action=list&group=Network.RTSP.Port" ? "Network.RTSP.Port=\"" + rtspPort + "\"\r\n" : "", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "n10xx", DevTypeId = N10xx, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "root", Password = "root",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType(driverType, driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /param.cgi?action=list&group=Network.RTSP.Port ", webRequests[0]);
                lock (frames) return frames.ToList();
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The host registers the 3S type under the plug-in's own id; an H.264 channel's main stream plays /cam1/h264 on the
        // RTSP port the camera's param.cgi gives and hands on the key frame.
        [Fact]
        public void N10xxH264ChannelPlaysCam1H264OnTheRtspPortOfParamCgi()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("3S N10xx", registry.DevTypes[N10xx].DevTypeBrandName + " " + registry.DevTypes[N10xx].DevTypeModelName);

            var rtspRequests = new List<string>();
            var frames = Play(VideoStreamFormats.H264, H264Sdp, StapA, typeof(H264MotionStreamSource), rtspRequests, new List<string>());
            Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam1/h264 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // A camera's RTSP server on loopback with a video and an ONVIF metadata track: each SETUP is answered on the
        // interleaved channels the driver asks for; after PLAY the key frame and the metadata text go every 50 ms.
        private static TcpListener RtspCameraWithMetadata(string metadata, List<string> requests)
        {
            string sdp = H264Sdp + "m=application 0 RTP/AVP 107\r\na=rtpmap:107 vnd.onvif.metadata/90000\r\na=control:trackID=2\r\n";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (bool served = false; !served; )
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var channels = new Dictionary<string, int>();
                        string request;
                        while ((request = ReadRequest(stream)) != null && (served || request.Split('\n')[0].Contains(" RTSP/")))
                        {
                            served = true;
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\nSession: 7\r\n";
                            string answer = head + "\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                            {
                                var interleaved = Regex.Match(request, @"interleaved=(\d+)");
                                int channel = interleaved.Success ? int.Parse(interleaved.Groups[1].Value) : 2 * channels.Count;
                                channels[request.Split('\n')[0].Contains("trackID=2") ? "metadata" : "video"] = channel;
                                answer = head + "Transport: RTP/AVP/TCP;unicast;interleaved=" + channel + "-" + (channel + 1) + "\r\n\r\n";
                            }
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                foreach (var track in channels)
                                {
                                    var payload = track.Key == "video" ? StapA : Encoding.ASCII.GetBytes(metadata);
                                    int length = 12 + payload.Length;
                                    bytes = new byte[] { 0x24, (byte)track.Value, (byte)(length >> 8), (byte)length, 0x80, (byte)(0x80 | (track.Key == "video" ? 96 : 107)),
                                        (byte)(seq >> 8), (byte)seq, 0, 0, 0, 0, 0x11, 0x22, 0x33, (byte)(track.Key == "video" ? 0x44 : 0x55) }.Concat(payload).ToArray();
                                    stream.Write(bytes, 0, bytes.Length);
                                }
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string ReadRequest(System.IO.Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || bytes[bytes.Count - 4] != '\r' || bytes[bytes.Count - 3] != '\n' || bytes[bytes.Count - 2] != '\r' || bytes[bytes.Count - 1] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // With the camera's motion detection on, the H.264 driver also sets up the metadata track and hands its text to
        // the detection helper: the camera's IsMotion message raises the channel's motion event.
        [Fact]
        public void N10xxH264ChannelRaisesTheMotionOfItsMetadataTrack()
        {
            var rtspRequests = new List<string>();
            var rtsp = RtspCameraWithMetadata("MotionAlarm <tt:SimpleItem Name=\"IsMotion\" Value=\"true\"/>", rtspRequests);
            var web = StandInCameras.HttpCamera(path => "Network.RTSP.Port=\"" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\"\r\n", new List<string>());
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "n10xx-md", DevTypeId = N10xx, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "root", Password = "root", IsCamMDEnabled = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var motions = new List<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var motion = e.Event as Gardalor.IpDevices.Events.MotionDetectedDeviceEvent;
                    if (motion != null)
                        lock (motions) motions.Add(motion);
                };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (motions) return motions.Count > 0; }, 10000), string.Join("|", rtspRequests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (rtspRequests) Assert.Contains(rtspRequests, r => r.StartsWith("SETUP") && r.Split('\n')[0].Contains("trackID=2"));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // An MJPEG channel's main stream plays /cam1/mjpeg there and hands on the JPEG picture of the RTP packets.
        [Fact]
        public void N10xxMjpegChannelPlaysCam1Mjpeg()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var rtspRequests = new List<string>();
            var frames = Play(VideoStreamFormats.MJPEG, sdp, picture, typeof(MjpegStreamSource), rtspRequests, new List<string>());
            Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
            lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam1/mjpeg ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The inputs stream polls the camera's portctrl.cgi list; the first answer raises every input's state (in1 is
        // input 1), a later one only the input that changed.
        [Fact]
        public void N10xxInputsStreamRaisesTheInputTheCameraChanges()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "in1=0\r\nin2=0\r\nout1=0\r\n" : "in1=0\r\nin2=1\r\nout1=0\r\n"; }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "n10xx-io", DevTypeId = N10xx, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "root", Password = "root", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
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
                    Assert.IsType<MideDor.DevCon._3S.IO.ThreeS_IOSubStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 1); }, 10000), string.Join("|", requests.ToArray()));
                    lock (events) Assert.Equal("1=0,2=0,2=1", string.Join(",", events.Select(e => e.InputNumber + "=" + e.Level)));
                    lock (requests) Assert.StartsWith("GET /portctrl.cgi?action=list ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // RelayOutputController2 (ThreeSDevicePlugin's alarm source): output 0 is portctrl.cgi's out1.
        [Fact]
        public void RelayOutputController2SwitchesTheOutputNumberedFromOne()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera((line, body) => "OK", requests);
            try
            {
                var relay = (IDigitalOutputsController)DigitalOutputsControllerTests.Create("RelayOutputController2", DigitalOutputsControllerTests.Params(camera));
                relay.Reinitialization();
                relay.SetOutput(1, 1);
                Assert.Contains("GET /portctrl.cgi?action=update&out2=1 HTTP/1.1", DigitalOutputsControllerTests.Lines(requests));
                Assert.False(relay.GetCapabilities().ImpulseModeSupports);
            }
            finally { camera.Stop(); }
        }
    }
}
