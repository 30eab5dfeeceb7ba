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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24b (session 14): the RTSP stream providers of 006_MideDor/src/CameraStreaming joined to
    // 003's RtspFrameProvider, each against a stand-in camera on 127.0.0.1 (its HTTP configuration page and its RTSP server).
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24bTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        private static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        private static CameraStreamBase CreateStream(string typeName, string address, Dictionary<int, ExternalNetworkPortInfo> ports, SubStreamParameters subParams)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24b-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, subParams);
        }

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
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

        // The camera's web server on loopback: answers every GET with the given text, one request a connection.
        private static TcpListener HttpCamera(string body, List<string> requests)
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
                            // A form post's body is read too, so that the reply is not cut off by unread data at the close.
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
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

        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        [Fact]
        public void CgiRtspSubStreamReadsItsRtspPortFromTheConfigPageAndAsksForTheChosenResolution()
        {
            var requests = new List<string>();
            var rtsp = RtspCamera(Mpeg4Sdp, new[] { Vop }, requests);
            var http = HttpCamera("Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
            try
            {
                var driver = CreateStream("CameraStreaming.CgiRtspSubStream", "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    new Dictionary<int, ExternalNetworkPortInfo>(),
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4, VideoResolution = new System.Drawing.Size(640, 480) });
                Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(FirstFrame(driver));

                lock (requests)
                {
                    Assert.StartsWith("GET /config.cgi?action=list&group=Network.RTSP.Port HTTP/1.1", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4/media\.amp\?resolution=640x480 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
            }
            finally
            {
                http.Stop();
                rtsp.Stop();
            }
        }

        [Fact]
        public void LoginSessionConnectionLogsInForASessionThatItsRtspPathCarriesAndLogsOutAtTheStop()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = RtspCamera(sdp, new[] { Sps, Pps, Idr }, requests);
            var http = HttpCamera("<html>sessionID=4711</html>", requests);
            try
            {
                var driver = CreateStream("CameraStreaming.LoginSessionConnection", "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(FirstFrame(driver));

                lock (requests)
                {
                    Assert.StartsWith("POST /login.cs ", requests[0]);
                    Assert.EndsWith("action=login&userName=admin&password=secret", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/StreamingSetting\?version=1\.0&sessionID=4711&action=getRTSPStream&ChannelID=1&ChannelName=Channel1&EncoderPort=0 ",
                        requests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.StartsWith("GET /logout.cs?sessionID=4711&action=logout ", requests.Last(r => r.StartsWith("GET")));
                }
            }
            finally
            {
                http.Stop();
                rtsp.Stop();
            }
        }

        [Fact]
        public void RtspStreamDriverPutsTheBase64CredentialsIntoTheH264PathOfTheExtraStream()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = RtspCamera(sdp, new[] { Sps, Pps, Idr }, requests);
            try
            {
                // The driver's RTSP port is the fixed 554; the channel's port setting for 554 points it at the stand-in.
                var driver = CreateStream("CameraStreaming.RtspStreamDriver", "127.0.0.1",
                    new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    new SubStreamParameters(StreamTypes.Extra) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(FirstFrame(driver));

                lock (requests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264-2&basic_auth=YWRtaW46c2VjcmV0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }
    }
}
