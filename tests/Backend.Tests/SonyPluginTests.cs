using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Sony plug-in (006 MacroscopPlugin30) loaded by the server's plug-in host, and a channel of its SNC type
    // streaming H.264 from a stand-in camera on 127.0.0.1 through SncCameraStream. The Sony drivers made directly: the
    // detection poller of ObjectDetectionProvider.2.cs on the built HttpStreamSourceBase (the GET of /command/mddata.cgi
    // cut between CR LF CR LF and "--") and JpegImageProvider.cs on the built HttpMediaStreamProviderBase (a multipart GET
    // of /image1 or /image2), against StandInCameras' camera on 127.0.0.1, which serves the request lines it is given
    // and answers any other with 404.
    [Collection("LogFacade.LogManager")]
    public class SonyPluginTests
    {
        // The connection of a channel to the stand-in camera, with the server's basic plug-in set up.
        private static ConnectionParameters Camera(System.Net.Sockets.TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "sony-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The sub-stream asks /image2; each JPEG part of the multipart answer comes out as an MJPEG frame holding it.
        [Fact]
        public void JpegImageProviderStreamsEachJpegPartAsAFrame()
        {
            var picture = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\n\r\n").Concat(picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part, new[] { "GET /image2 HTTP/1.1" });
            try
            {
                var driver = new JpegImageProvider(Camera(camera), new SubStreamParameters(StreamTypes.Extra) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
                var frames = new List<Gardalor.Frames.Video.RawMJPEGFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((Gardalor.Frames.Video.RawMJPEGFrame)args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var data = frames[1].UndecodedRefData;
                    Assert.Equal(picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.Equal("GET /image2 HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A camera without zones: the provider posts its default zone (key "1", the whole picture); a streamed part
        // naming zone 1 with a count above zero comes out as motion in that zone.
        [Fact]
        public void ObjectDetectionProviderReportsMotionInTheDefaultZoneItPosted()
        {
            var part = Encoding.ASCII.GetBytes("--boundary\r\nContent-Type: text/plain\r\n\r\nObjectDetection1=1\r\n");
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=boundary", part, new[] { "GET /command/mddata.cgi HTTP/1.1" });
            try
            {
                var driver = new ObjectDetectionProvider(Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var events = new List<MotionDetectedDeviceEvent>();
                driver.EventReceived += (sender, args) => { lock (events) if (args.Event is MotionDetectedDeviceEvent e) events.Add(e); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (events) Assert.Equal(new[] { new Rect(0, 0, 1, 1) }, events[0].Rects);
                // The post is written and the socket closed without a reply read, so the camera logs it on its own thread.
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Contains("POST /command/objectdetection.cgi HTTP/1.1"); }, 10000));
                lock (requests)
                {
                    Assert.Equal("GET /command/inquiry.cgi?inq=objectdetection HTTP/1.1", requests[0]);
                    Assert.Contains("GET /command/mddata.cgi HTTP/1.1", requests);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        private static readonly Guid SncType = new Guid("1F377813-9E21-4E2F-BBB8-9CB1F34CBEE3");

        [Fact]
        public void ServersPluginHostRegistersTheSixSonyTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            foreach (var id in new[] { "8105DE0F-FDFF-4925-B86A-DB1F13A2160A", "FCCA063C-E72E-415d-831B-84FDB0886FF1",
                "CA1E9B08-4DB4-4411-8744-B720DD527E35", "F6038B50-C07F-4dc5-965F-9F2A8B267148", "03C51513-AF43-4165-8D0F-E7E46EDA9466" })
                Assert.Equal("Sony", types[new Guid(id)].DevTypeBrandName);
            Assert.Equal("Sony SNC", types[SncType].DevTypeBrandName + " " + types[SncType].DevTypeModelName);
        }

        // A stand-in camera: answers the first request with a multipart reply whose parts are the given H.264 access
        // units, typed video/h264, and keeps the connection open.
        private static TcpListener H264Camera(List<string> requests, params byte[][] parts)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var s = c.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int b = s.ReadByte();
                            if (b < 0) break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()));
                        var reply = new MemoryStream();
                        byte[] h = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace;boundary=frame\r\n\r\n");
                        reply.Write(h, 0, h.Length);
                        foreach (byte[] p in parts)
                        {
                            h = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: video/h264\r\nContent-Length: " + p.Length + "\r\n\r\n");
                            reply.Write(h, 0, h.Length);
                            reply.Write(p, 0, p.Length);
                            reply.Write(new byte[] { 13, 10 }, 0, 2);
                        }
                        s.Write(reply.ToArray(), 0, (int)reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The SNC type maps the server's main stream to SncCameraStream whatever the format; H.264 with the channel's
        // sound on asks /h264?audioin=on on the channel's address and hands each part of the multipart reply typed
        // video/h264, a whole access unit, to the server's main stream as an H.264 frame.
        [Fact]
        public void SncChannelStreamsTheCamerasH264FromH264Path()
        {
            var au = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            var requests = new List<string>();
            var camera = H264Camera(requests, au, au);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = SncType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<SncCameraStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.StartsWith("GET /h264?audioin=on", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
