using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Parsing.TransportLevel.Pattern;
using Xunit;

namespace Backend.Tests
{
    public class Basic4Tests
    {
        private static readonly byte[] Jpeg1 = { 0xFF, 0xD8, 1, 2, 3, 0x0D, 0x0A, 4, 0xFF, 0xD9 };
        private static readonly byte[] Jpeg2 = { 0xFF, 0xD8, 9, 8, 7, 6, 5, 0xFF, 0xD9 };

        private static byte[] Part(byte[] jpeg)
        {
            var head = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
            return head.Concat(jpeg).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        // A camera's MJPEG page on loopback: one HTTP answer of multipart/x-mixed-replace parts, sent piece by piece.
        private static TcpListener MjpegCamera(out string url)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/mjpg/video.mjpg";
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var request = new byte[4096];
                        stream.Read(request, 0, request.Length);
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        foreach (var part in new[] { Part(Jpeg1), Part(Jpeg2) })
                        {
                            stream.Write(part, 0, 30);
                            stream.Flush();
                            Thread.Sleep(50);
                            stream.Write(part, 30, part.Length - 30);
                        }
                        Thread.Sleep(2000);
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void MjpegOverHttpIsSplitIntoItsJpegFramesByContentLength()
        {
            string url;
            var listener = MjpegCamera(out url);
            try
            {
                Dictionary<string, string> headers;
                using (var stream = CgiHttpClient.GetStreamWithHeaders(null, url, out headers, false, false))
                {
                    Assert.StartsWith("multipart/x-mixed-replace", headers["content-type"]);
                    var parser = new LegacyHttpParser(stream);
                    var first = parser.ReadChunk(CancellationToken.None);
                    Assert.Equal(Jpeg1, first.Buffer.Skip(first.BeginOffset).Take(first.Length).ToArray());
                    Assert.Equal("image/jpeg", parser.ContentType);
                    var second = parser.ReadChunk(CancellationToken.None);
                    Assert.Equal(Jpeg2, second.Buffer.Skip(second.BeginOffset).Take(second.Length).ToArray());
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void JpegFramesAreCutOutOfARawStreamByTheirStartAndEndMarkers()
        {
            var bytes = new byte[] { 0, 0, 7 }.Concat(Jpeg1).Concat(new byte[] { 5 }).Concat(Jpeg2).Concat(new byte[20]).ToArray();
            var parser = new PatternParser2();
            parser.InitializeParameters(new PatternParser3(new MemoryStream(bytes), new byte[] { 0xFF, 0xD8 }, new byte[] { 0xFF, 0xD9 }, IncomingBorder.Both));

            var first = parser.ReadChunk(CancellationToken.None);
            Assert.Equal(Jpeg1, first.Buffer.Skip(first.BeginOffset).Take(first.Length).ToArray());
            var second = parser.ReadChunk(CancellationToken.None);
            Assert.Equal(Jpeg2, second.Buffer.Skip(second.BeginOffset).Take(second.Length).ToArray());
        }
    }
}
