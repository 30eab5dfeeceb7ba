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
    // Easyn cameras' drivers against stand-in cameras on 127.0.0.1: the Hi3510 PTZ controller (006_MideDor/src, on
    // 003's PtzControllerBase); the Easyn plug-in (EasynDevicePlugin) loaded by the server's plug-in host, an F series
    // channel made through the registry as the server makes it, its main stream (FSeriesStreamer, the H3 series' RTSP
    // tunnelled in one HTTP GET). Camera and Address serve other plug-ins' tests.
    [Collection("LogFacade.LogManager")]
    public class EasynPluginTests
    {
        // A stand-in camera: answers each request with "OK", one request a connection, and notes "METHOD path [body]".
        internal static TcpListener Camera(List<string> requests)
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

        internal static string Address(TcpListener camera)
        {
            return "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
        }

        // Hi3510PtzController: a pan alone is one hi3510 ptzctrl.cgi request with -act=right.
        [Fact]
        public void Hi3510PansRightWithOneRequest()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new Hi3510PtzController(Address(camera), "admin", "admin");
                ptz.ContiniousMove(50, 0);
                lock (requests) Assert.Equal(new[] { "GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=right" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // Hi3510PtzController: a diagonal has no single command, so a thread alternates left and down until Stop, which
        // ends the thread and sends -act=stop.
        [Fact]
        public void Hi3510EmulatesADiagonalUntilStop()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new Hi3510PtzController(Address(camera), "admin", "admin");
                ptz.ContiniousMove(-50, -50);
                for (int i = 0; i < 100; i++)
                {
                    lock (requests) if (requests.Count >= 2) break;
                    Thread.Sleep(50);
                }
                ptz.Stop();
                string[] seen;
                lock (requests) seen = requests.ToArray();
                Assert.Equal("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=left", seen[0]);
                Assert.Equal("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=down", seen[1]);
                Assert.Equal("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=stop", seen.Last());
            }
            finally { camera.Stop(); }
        }

        // Hi3510PtzController: a new diagonal during a diagonal replaces the old directions (right and up after left and
        // down).
        [Fact]
        public void Hi3510TurnsADiagonalIntoAnother()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new Hi3510PtzController(Address(camera), "admin", "admin");
                ptz.ContiniousMove(-50, -50);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 0; }, 5000));
                ptz.ContiniousMove(50, 50);
                bool turned = SpinWait.SpinUntil(() => { lock (requests) return requests.Contains("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=up"); }, 5000);
                ptz.Stop();
                Assert.True(turned);
                lock (requests) Assert.Contains("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=right", requests);
            }
            finally { camera.Stop(); }
        }

        // A TCP-interleaved RTP packet: '$', the channel, four bytes, the 16-bit length, the RTP header, the payload.
        private static byte[] Interleaved(ushort seq, uint timestamp, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, 0, 0, 0, 0, (byte)(length >> 8), (byte)length,
                0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                (byte)(timestamp >> 24), (byte)(timestamp >> 16), (byte)(timestamp >> 8), (byte)timestamp, 1, 2, 3, 4 }.Concat(payload).ToArray();
        }

        // The Easyn camera's web server: the livestream GET is answered by its 200 with the session description
        // (video payload type 96 on interleaved channels 0-1), then SPS, PPS and two key frames (each NAL unit behind its
        // start code, as the driver's assembler takes them); any other request by an empty 200.
        private static TcpListener LivestreamCamera(List<string> requests,
            string description = "m=video 96 H264/90000\r\nm=audio 8 G711/8000\r\nhisiinterleaved=0-1;\r\n\r\n")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                {
                                    stream.ReadTimeout = 10000;
                                    var request = new StringBuilder();
                                    while (!request.ToString().EndsWith("interleaved=0-1\r\n") && !(request.ToString().EndsWith("\r\n\r\n") && !request.ToString().Contains("Content-Length")))
                                        request.Append((char)stream.ReadByte());
                                    lock (requests) requests.Add(request.ToString());
                                    if (!request.ToString().Contains("/livestream/"))
                                    {
                                        var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                                        stream.Write(ok, 0, ok.Length);
                                        return;
                                    }
                                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n" +
                                        description);
                                    var sps = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
                                    var pps = new byte[] { 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80 };
                                    var idr = new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
                                    var packets = Interleaved(1, 1000, false, sps).Concat(Interleaved(2, 1000, false, pps))
                                        .Concat(Interleaved(3, 1000, true, idr)).Concat(Interleaved(4, 2000, true, idr)).ToArray();
                                    stream.Write(answer, 0, answer.Length);
                                    stream.Write(packets, 0, packets.Length);
                                    while (stream.ReadByte() >= 0) { }
                                }
                            }
                            catch (Exception) { } // the driver hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Easyn F series with an H.264 main stream: FSeriesStreamer GETs /livestream/11 with the RTSP transport in its
        // body and hands on the key frame of the interleaved RTP that follows the camera's answer.
        [Fact]
        public void EasynFSeriesChannelStreamsTheKeyFrameOfTheTunnelledRtsp()
        {
            var requests = new List<string>();
            var camera = LivestreamCamera(requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = SurveonPluginTests.EasynF, Ip = "127.0.0.1:" + port,
                Login = "admin", Password = "secret",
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<HttpLivestreamProvider>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (requests)
            {
                var get = requests.Single(r => r.Contains("/livestream/"));
                Assert.StartsWith("GET http://127.0.0.1:" + port + "/livestream/11?action=play&media=video_audio_data HTTP/1.1\r\n", get);
                Assert.EndsWith("\r\n\r\nCseq: 1\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n", get);
            }
        }

        // A camera without an audio track, on a channel with the sound off: its description has no m=audio line, and the
        // video still plays.
        [Fact]
        public void EasynFSeriesChannelWithTheSoundOffStreamsACameraThatHasNoAudioTrack()
        {
            var requests = new List<string>();
            var camera = LivestreamCamera(requests, "m=video 96 H264/90000\r\nhisiinterleaved=0-1;\r\n\r\n");
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = SurveonPluginTests.EasynF, Ip = "127.0.0.1:" + port,
                Login = "admin", Password = "secret", IsSoundOn = false,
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
