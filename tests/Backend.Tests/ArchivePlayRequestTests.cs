using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // The RTSP play request of a camera's archive playback (RtspPlayRequest, as
    // ArchiveFrameSourceBase.CreateTcpTransport builds it), against a stand-in archive camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ArchivePlayRequestTests
    {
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

        // An archive camera on loopback: answers OPTIONS, DESCRIBE (one H.264 track), SETUP and PLAY, then closes.
        private static Thread Camera(TcpListener listener, List<string> requests)
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var thread = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    string request;
                    while ((request = ReadRequest(stream)) != null)
                    {
                        requests.Add(request);
                        string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                        string answer;
                        if (request.StartsWith("OPTIONS"))
                            answer = head + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n";
                        else if (request.StartsWith("DESCRIBE"))
                        {
                            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Archive\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                                         "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
                            answer = head + "Content-Base: rtsp://127.0.0.1:" + port + "/archive/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                        }
                        else if (request.StartsWith("SETUP"))
                            answer = head + "Session: 5150;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                        else
                            answer = head + "Session: 5150\r\n\r\n";
                        var bytes = Encoding.ASCII.GetBytes(answer);
                        stream.Write(bytes, 0, bytes.Length);
                        if (request.StartsWith("PLAY"))
                            break;
                    }
                }
            });
            thread.Start();
            return thread;
        }

        [Fact]
        public void ArchiveTcpTransportSendsPlayWithTheClockRangeAndScaleOfThePlayback()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "archplay-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            var camera = Camera(listener, requests);
            try
            {
                var settings = new RtspStreamSettings
                {
                    Host = "127.0.0.1",
                    Port = ((IPEndPoint)listener.LocalEndpoint).Port,
                    MediaPath = "/archive",
                    VideoFormat = Gardalor.Config.VideoStreamFormats.H264,
                    StreamType = NetworkStreamType.VideoOnly,
                };
                // As ArchiveFrameSourceBase.CreateTcpTransport builds it: the fragment's start and end, the scale text.
                var start = new DateTime(2024, 3, 5, 10, 26, 16, 250, DateTimeKind.Utc);
                var end = new DateTime(2024, 3, 5, 12, 17, 0, DateTimeKind.Utc);
                var session = new RtspPlayRequest(settings, new StandardTcpClientFactory(), start, end, "4.000");
                try
                {
                    Assert.True(session.Open());
                }
                finally
                {
                    session.Teardown();
                }

                Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY" }, requests.Take(4).Select(r => r.Substring(0, r.IndexOf(' '))));
                string play = requests[3];
                Assert.StartsWith("PLAY rtsp://127.0.0.1", play);
                Assert.Contains("\r\nRange: clock=20240305T102616.2500Z-20240305T121700.0000Z\r\n", play);
                Assert.Contains("\r\nScale: 4.000\r\n", play);
                Assert.Contains("\r\nSession: 5150\r\n", play);
                Assert.EndsWith("\r\n\r\n", play);
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }
    }
}
