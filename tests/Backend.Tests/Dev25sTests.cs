using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev25s (session 15): the drivers' parts of 006_MideDor/src's subfolders brought in this
    // session, each against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Dev25sTests
    {
        private static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev25s-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // The camera's web server on loopback: answers each GET with what the given function makes of its request line,
        // one request a connection; every request line is kept.
        private static TcpListener HttpCamera(Func<string, string> answer, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            string line = request.Substring(0, request.IndexOf("\r\n", StringComparison.Ordinal));
                            lock (requests) requests.Add(line);
                            string body = answer(line);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length +
                                "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // As ACTi's alarm stream makes its helper: with the channel's connection, what to do with the areas in motion
        // and what to do when none is.
        private static object ActiHelper(ConnectionParameters conParams, Action<Rect[]> motion, Action noMotion)
        {
            var type = typeof(CameraStreamBase).Assembly.GetType("CameraStreaming.ActiMotionDetectionHelper", true);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { conParams, motion, noMotion }, null);
        }

        private static void Process(object helper, byte[] packet)
        {
            helper.GetType().GetMethod("ProcessDetectionData").Invoke(helper, new object[] { packet });
        }

        private static void FreeResources(object helper)
        {
            helper.GetType().GetMethod("FreeResources").Invoke(helper, null);
        }

        // An ACTi event packet: the "ACTi9" tag, then the motion bits of the areas in byte 12.
        private static byte[] ActiPacket(byte motionBits)
        {
            var packet = new byte[16];
            Encoding.ASCII.GetBytes("ACTi9").CopyTo(packet, 0);
            packet[12] = motionBits;
            return packet;
        }

        [Fact]
        public void ActiMotionHelperReadsTheCamerasAreasAndReportsTheAreaWhoseBitIsSet()
        {
            var requests = new List<string>();
            var http = HttpCamera(line => line.Contains("VIDEO_RESOLUTION") ? "VIDEO_RESOLUTION='N640x480'\r\n"
                : line.Contains("MOTION_CONFIG") ? "MOTION_CONFIG='1,1,64,48,320,240,80,2,6'\r\nMOTION_CONFIG='2,0,0,0,639,479,80,2,6'\r\n" : "", requests);
            object helper = null;
            try
            {
                var reported = new List<Rect[]>();
                int cleared = 0;
                helper = ActiHelper(Camera(((IPEndPoint)http.LocalEndpoint).Port), rects => reported.Add(rects), () => cleared++);
                helper.GetType().GetMethod("Initialize").Invoke(helper, null);

                lock (requests)
                {
                    Assert.Contains("GET /cgi-bin/encoder?USER=admin&PWD=secret&CHANNEL=1&MOTION_CONFIG HTTP/1.1", requests);
                    Assert.Contains("GET /cgi-bin/encoder?USER=admin&PWD=secret&CHANNEL=1&VIDEO_RESOLUTION HTTP/1.1", requests);
                }

                // Area 1 (enabled) is bit 1 of byte 12; area 2 is off on the camera and not watched.
                Process(helper, ActiPacket(0x02));
                var rect = Assert.Single(Assert.Single(reported));
                Assert.Equal(new Rect(0.1, 0.1, 0.4, 0.4), rect);

                Process(helper, ActiPacket(0x00));
                Assert.Equal(1, cleared);

                // A packet of another kind says nothing: the area keeps its state, nothing is reported again at once.
                Process(helper, Encoding.ASCII.GetBytes("something else"));
                Assert.Single(reported);
                Assert.Equal(1, cleared);
            }
            finally
            {
                if (helper != null)
                    FreeResources(helper);
                http.Stop();
            }
        }

        [Fact]
        public void ActiMotionHelperSetsTheWholeFrameAsAreaOnACameraWithNoneEnabled()
        {
            var requests = new List<string>();
            var http = HttpCamera(line => line.Contains("VIDEO_RESOLUTION") ? "VIDEO_RESOLUTION='N1280x720'\r\n"
                : line.Contains("MOTION_CONFIG=") ? "OK\r\n" : "MOTION_CONFIG='1,0,0,0,100,100,80,2,6'\r\n", requests);
            object helper = null;
            try
            {
                var reported = new List<Rect[]>();
                helper = ActiHelper(Camera(((IPEndPoint)http.LocalEndpoint).Port), rects => reported.Add(rects), () => { });
                helper.GetType().GetMethod("Initialize").Invoke(helper, null);

                lock (requests)
                    Assert.Contains("GET /cgi-bin/encoder?USER=admin&PWD=secret&CHANNEL=1&MOTION_CONFIG=1,1,0,0,1279,719,80,2,6 HTTP/1.1", requests);

                Process(helper, ActiPacket(0x02));
                Assert.Equal(new Rect(0, 0, 1, 1), Assert.Single(Assert.Single(reported)));
            }
            finally
            {
                if (helper != null)
                    FreeResources(helper);
                http.Stop();
            }
        }

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        // The camera's RTSP server on loopback: answers with the given SDP and, after PLAY, sends the given RTP payloads
        // interleaved on channel 0 (the last one of each round with the marker) until the driver hangs up.
        private static TcpListener RtspCamera(string sdp, byte[][] frame, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += (ushort)frame.Length)
                            {
                                bytes = frame.SelectMany((payload, i) => Rtp((ushort)(seq + i), i == frame.Length - 1, payload)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Starts the driver as the channel does, waits for its first frame and stops it; the test ends only when the
        // driver's worker has ended.
        private static Gardalor.Frames.RawFrame FirstFrame(CameraStreamBase driver)
        {
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames) return frames[0];
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
            }
        }

        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        private static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // MacroscopPlugin20's H.264 stream (and GeoVision's, JVC's JPEG one beside it): the RTSP port read off the camera's
        // parameter page, the main stream's path "/h264_2".
        [Fact]
        public void H264FrameProvider5AsksTheCameraForItsRtspPortAndStreamsTheMainPath()
        {
            var requests = new List<string>();
            var rtsp = RtspCamera(H264Sdp, new[] { Sps, Pps, Idr }, requests);
            var http = HttpCamera(line => "Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
            try
            {
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("MideDor.H264FrameProvider5", true),
                    Camera(((IPEndPoint)http.LocalEndpoint).Port),
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(FirstFrame(driver));

                lock (requests)
                {
                    Assert.Equal("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port HTTP/1.1", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264_2 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
            }
            finally
            {
                http.Stop();
                rtsp.Stop();
            }
        }
    }
}
