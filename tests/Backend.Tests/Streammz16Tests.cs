using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // Stream/provider files M-Z of 006_MideDor/src (issues 24, 29-31), part streammz16 (session 12), against a
    // stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Streammz16Tests
    {
        // A stand-in camera: answers each request with "OK", one request a connection, and notes "METHOD path [body]".
        private static TcpListener Camera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(parts[0] + " " + parts[1] + (body.Length > 0 ? " " + body : ""));
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // PresetNamesProvider (Macroscop's preset list on JsonPtzController): presets are named from "0", unlike the
        // base's "1".."20", and recalling one posts its zero-based index to frmPTZ.
        [Fact]
        public void PresetNamesProviderNamesFromZeroAndRecallsThroughFrmPtz()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new PresetNamesProvider(Params(camera));
                string[] names = ptz.GetPresetsNames();
                Assert.Equal(Enumerable.Range(0, 20).Select(i => i.ToString()).ToArray(), names);
                ptz.SetPresetPosition(3);
                const string auth = "{\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"admin\",\"pwd\":\"admin\"},";
                lock (requests) Assert.Equal(new[]
                {
                    "POST //goform//frmPTZ " + auth + "\"data\":{\"type\":4,\"ch\":1,\"oper\":{\"code\":39,\"idx\":3}}}"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
        // PathSelectingRtspStream (Macroscop's MJPEG sub-streams of MacroscopPlugin2, on the built RtspFrameProvider):
        // port 554 unless the address names one, /ch1.h264 asked for on the alternative stream, and the H.264 key frame
        // handed on.
        [Fact]
        public void PathSelectingRtspStreamAsksForTheAlternativePath()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            try
            {
                // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streammz16-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var driver = new PathSelectingRtspStream(Params(rtsp), new SubStreamParameters(StreamTypes.Alternative) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/ch1\.h264 ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally { rtsp.Stop(); }
        }
        // PanoramicStreamSubStream (a fisheye camera's area as its own RTSP stream, on the built RtspFrameProvider): the
        // channel's panoramic area 2 asks for /Streaming/Channels/201, on the RTSP port set for the channel (554 by default).
        [Fact]
        public void PanoramicStreamSubStreamAsksForItsAreasChannel()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streammz16-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty,
                    false, false, false, false, "admin", "admin", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    new PanoramicModeAreaNumber(2), null, null, false, false, false);
                var driver = new PanoramicStreamSubStream(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/Streaming/Channels/201 ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally { rtsp.Stop(); }
        }
        // VirtualCameraStream (a virtual camera's live stream, on 006's MjpegStream6): the port set for 9090 and a path
        // built from the format, the stream (the main one: /main) and the channel of a multi-channel
        // server; the JPEG pictures come through as frames.
        [Fact]
        public void VirtualCameraStreamAsksForFormatStreamAndChannel()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = MideDorPartGOTests.MjpegCamera(jpeg, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streammz16-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 3, Guid.Empty,
                    true, false, false, false, "admin", "admin", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo> { { 9090, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                    null, null, null, false, false, false);
                var driver = new VirtualCameraStream(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /mjpeg/main/channel3 ", requests[0]);
            }
            finally { camera.Stop(); }
        }
    }
}
