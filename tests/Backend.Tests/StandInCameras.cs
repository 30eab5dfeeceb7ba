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
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Stand-in cameras on 127.0.0.1 that the device tests talk to: each answers HTTP requests (pages, multipart
    // streams, MJPEG) on a port of its own and notes the requests it got.
    internal static class StandInCameras
    {
        // The camera: each connection on its own thread; a request line in `served` gets 200 and then key frames
        // (SPS, PPS, IDR slice) until the client hangs up, any other gets 404.
        internal static TcpListener Camera(List<string> requests, params string[] served)
        {
            return Camera(requests, "video/h264", JassunPluginTests.StartCode.Concat(JassunPluginTests.Sps).Concat(JassunPluginTests.StartCode).Concat(JassunPluginTests.Pps).Concat(JassunPluginTests.StartCode).Concat(JassunPluginTests.Idr).ToArray(), served);
        }

        // The same camera sending `part` of `contentType` over and over.
        internal static TcpListener Camera(List<string> requests, string contentType, byte[] part, string[] served)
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
                                    string request = JassunPluginTests.ReadRequest(stream);
                                    if (request == null)
                                        return;
                                    string line = request.Substring(0, request.IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    bool ok = served.Contains(line);
                                    var head = Encoding.ASCII.GetBytes(ok ? "HTTP/1.1 200 OK\r\nContent-Type: " + contentType + "\r\n\r\n" : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                                    stream.Write(head, 0, head.Length);
                                    while (ok)
                                    {
                                        stream.Write(part, 0, part.Length);
                                        Thread.Sleep(20);
                                    }
                                }
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A stand-in HTTP camera: answers each request (head and body, one a connection) with the body for its path.
        internal static TcpListener HttpCamera(Func<string, byte[]> answer, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            stream.ReadTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            var text = head.ToString();
                            int at = text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                            if (at >= 0)
                            {
                                int length = int.Parse(text.Substring(at + 15, text.IndexOf('\r', at) - at - 15).Trim());
                                var body = new byte[length];
                                for (int read = 0; read < length;)
                                    read += stream.Read(body, read, length - read);
                                text += Encoding.UTF8.GetString(body);
                            }
                            lock (requests) requests.Add(text);
                            byte[] reply = answer(text.Split(' ')[1]);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static TcpListener HttpCamera(Func<string, string> answer, List<string> requests)
        {
            return HttpCamera(path => Encoding.ASCII.GetBytes(answer(path)), requests);
        }

        // A camera's web server on loopback: pages answered by their path and query (empty for others), the Surveon login
        // form giving the session cookie; one request a connection, each request kept with its body.
        internal static TcpListener HttpCamera(Dictionary<string, string> pages, List<string> requests)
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
                            stream.ReadTimeout = 10000;
                            string request = AvtechPluginTests.ReadRequest(stream);
                            if (request == null)
                                continue;
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            string path = request.Split(' ')[1];
                            var cookie = path == "/cgi-bin/checkLogin.cgi" ? "Set-Cookie: sessionId=4711; path=/\r\n" : "";
                            string body;
                            pages.TryGetValue(path, out body);
                            body = body ?? string.Empty;
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: " + body.Length +
                                "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The camera's web interface on loopback: answers a GET of a path it knows with that page, others with 404; every
        // request line is kept as "METHOD path".
        internal static TcpListener WebCamera(Dictionary<string, string> pages, List<string> requests)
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
                            client.ReceiveTimeout = 10000;
                            var head = new List<byte>();
                            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Add((byte)b);
                            }
                            var parts = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None)[0].Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1]);
                            string page;
                            var status = pages.TryGetValue(parts[1], out page) ? "200 OK" : "404 Not Found";
                            page = page ?? "no";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/plain\r\nContent-Length: " +
                                page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A camera's MJPEG page on loopback: after the request it sends a JPEG picture as a part of a multipart answer every
        // 50 ms until the driver hangs up.
        internal static TcpListener MjpegCamera(byte[] jpeg, List<string> requests)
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
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=b\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        while (true)
                        {
                            var part = Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n")
                                .Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                            stream.Write(part, 0, part.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A camera's web server on 127.0.0.1: reads each request with its body (one a connection) and answers with the
        // body that answer gives for the request line and body.
        internal static TcpListener HttpCamera(Func<string, string, string> answer, List<string> requests)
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
                        try
                        {
                            using (client)
                            using (var stream = client.GetStream())
                            {
                                var head = DigitalOutputsControllerTests.ReadRequest(stream);
                                var length = Regex.Match(head, @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                                var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                                for (int read = 0; read < body.Length;)
                                    read += stream.Read(body, read, body.Length - read);
                                string text = Encoding.UTF8.GetString(body);
                                lock (requests) requests.Add(head + text);
                                string reply = answer(head.Split('\r')[0], text);
                                var bytes = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + Encoding.UTF8.GetByteCount(reply) + "\r\nConnection: close\r\n\r\n" + reply);
                                stream.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (Exception) { } // the client dropped its connection (a stream stopped mid-request): serve the next one
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
