using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the stream logs through the host's log manager
    public class BasicPartATests
    {
        // The least a driver over LegacyHttpCameraStream gives: its address and a playback loop.
        private class HttpCameraStream : LegacyHttpCameraStream
        {
            public HttpCameraStream(ConnectionParameters conParams, string url)
                : base(conParams, new SubStreamParameters(Gardalor.StreamTypes.Main))
            {
                auxiliaryLabel = url;
            }

            public bool Open() => OpenStream(CancellationToken.None);

            public string ReadBody() => new StreamReader(stream).ReadToEnd();

            public int Timeout => timeoutMs;

            public void Close() => ClearSources();

            protected override void PlaybackLoop(CancellationToken token) { }
        }

        private static ConnectionParameters Camera(string login, string password, bool narrow) =>
            new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, narrow, false, false,
                login, password, false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);

        // A camera that asks for Basic authentication: 401 to a request without the right Authorization header.
        private static HttpListener Camera(out string url, List<string> authorizations)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/video.mjpg";
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var thread = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    string auth = context.Request.Headers["Authorization"];
                    lock (authorizations) authorizations.Add(auth ?? "");
                    if (auth == "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")))
                    {
                        byte[] body = Encoding.ASCII.GetBytes("--frame");
                        context.Response.StatusCode = 200;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                    }
                    context.Response.Close();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        [Fact]
        public void LegacyHttpStreamFallsBackToBasicAuthenticationAndGivesUpOnAWrongPassword()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "basica-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            bool proxyOff = UrlQueryBuilder.DoNotUseProxy;
            UrlQueryBuilder.DoNotUseProxy = true;
            var authorizations = new List<string>();
            var listener = Camera(out string url, authorizations);
            try
            {
                var good = new HttpCameraStream(Camera("admin", "secret", false), url);
                Assert.True(good.Open());
                Assert.Equal("--frame", good.ReadBody());
                good.Close();
                lock (authorizations) // first without credentials, then Basic
                    Assert.Equal(new[] { "", "Basic YWRtaW46c2VjcmV0" }, authorizations.ToArray());

                var wrong = new HttpCameraStream(Camera("admin", "wrong", true), url);
                Assert.False(wrong.Open());
                Assert.Equal(45000, wrong.Timeout); // a narrow channel waits three times as long
                Assert.Equal(15000, good.Timeout);
            }
            finally
            {
                UrlQueryBuilder.DoNotUseProxy = proxyOff;
                listener.Close();
            }
        }

        // A stream whose reads fail, as a dropped connection does.
        private class BrokenStream : MemoryStream
        {
            public override int Read(byte[] buffer, int offset, int count) => throw new IOException("connection reset");
        }

        [Fact]
        public void CustomHeaderParserSplitsPacketsSkippingJunkAndEndsAtTheStreamsEnd()
        {
            // Interleaved packets (signature 0x00 0x10, 13-bit length in bytes 2-3) with junk before and between them.
            var bytes = new List<byte> { 0xAA, 0xBB, 0x00, 0x10, 0x01, 0x08 };
            for (byte b = 1; b <= 33; b++) bytes.Add(b);
            bytes.AddRange(new byte[] { 0x55, 0x00, 0x10, 0x00, 0x10, 7, 8 });
            var parser = new ParserFactoryImpl().CreateParser<SingleParser>(new CustomStreamParser(new MemoryStream(bytes.ToArray())));
            var payloads = new List<byte[]>();
            parser.PacketHandler = (header, data) =>
            {
                var copy = new byte[data.Length];
                Buffer.BlockCopy(data.Buffer, data.BeginOffset, copy, 0, data.Length);
                payloads.Add(copy);
            };

            Assert.Throws<EndOfStreamException>(() => parser.ProcessPackets<InterleavedRtpHeader>(CancellationToken.None));

            Assert.Equal(2, payloads.Count);
            Assert.Equal(Enumerable.Range(1, 33).Select(i => (byte)i).ToArray(), payloads[0]);
            Assert.Equal(new byte[] { 7, 8 }, payloads[1]);
        }

        [Fact]
        public void CustomHeaderParserWrapsAReadErrorUnlessItsStateSuppressesIt()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "basica-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var factory = new ParserFactoryImpl();
            var strict = factory.CreateParser<SingleParser>(new CustomStreamParser(new BrokenStream(), new ParseStateFlag()));
            var error = Assert.Throws<Basic.Parsing.TransportLevel.Custom.CustomParserException>(
                () => strict.ProcessPackets<InterleavedRtpHeader>(CancellationToken.None));
            Assert.IsType<IOException>(error.InnerException);

            var lenient = factory.CreateParser<SingleParser>(new CustomStreamParser(new BrokenStream(), new ParseStateFlag { SuppressExceptions = true }));
            lenient.ProcessPackets<InterleavedRtpHeader>(CancellationToken.None); // logged, and the processing ends
        }

        [Fact]
        public void UdpDatagramSentFromAnOffsetArrivesWhole()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 3000;
                sender.Connect((IPEndPoint)receiver.Client.LocalEndPoint);
                sender.SendDatagram(new byte[] { 9, 9, 1, 2, 3, 4 }, 2, 4);

                var buffer = new byte[64];
                int count = receiver.ReceiveBytes(buffer);

                Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer.Take(count).ToArray());
            }
        }
    }
}
