using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The drivers' HTTP and MJPEG stream providers on the built HTTP classes: HttpStreamProviderBase and
    // LegacyHttpCameraStream (its Basic authentication), JpegStreamProviderBase on HttpStreamSourceBase (the HTTP GET
    // of ContentBase, its response stream cut between the JPEG markers), MjpegFrameReceiver (HttpStreamClient read by
    // HttpMultipartParser), NovusMjpegStream and ImageCameraStream (on its own base MarkerBoundedStream); each made as
    // its plug-in makes it and run against a stand-in camera on 127.0.0.1 that sends JPEG pictures one after another.
    [Collection("LogFacade.LogManager")]
    public class HttpStreamProviderTests
    {
        internal static byte[] Bytes(IReferencedBytes data)
        {
            var bytes = new byte[data.Length];
            Buffer.BlockCopy(data.Buffer, data.Offset, bytes, 0, data.Length);
            return bytes;
        }

        internal static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        internal static readonly byte[] Jpeg1 = { 0xFF, 0xD8, 1, 2, 3, 0x0D, 0x0A, 4, 0xFF, 0xD9 };

        internal static readonly byte[] Jpeg2 = { 0xFF, 0xD8, 9, 8, 7, 6, 5, 0xFF, 0xD9 };

        // A camera's MJPEG page on loopback: multipart parts without Content-Length, sent in small pieces as a
        // camera's packets come.
        internal static TcpListener MjpegCamera(out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        var answer = new MemoryStream();
                        Write(answer, Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n"));
                        foreach (var jpeg in new[] { Jpeg1, Jpeg2, Jpeg1 })
                        {
                            Write(answer, Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\n\r\n"));
                            Write(answer, jpeg);
                            Write(answer, Encoding.ASCII.GetBytes("\r\n"));
                        }
                        var bytes = answer.ToArray();
                        for (int i = 0; i < bytes.Length; i += 7)
                        {
                            stream.Write(bytes, i, Math.Min(7, bytes.Length - i));
                            stream.Flush();
                            Thread.Sleep(2);
                        }
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // An HTTP camera stream as a device plug-in writes one: the media path, and each part a JPEG frame.
        private class MjpegCameraStream : HttpStreamProviderBase
        {
            public MjpegCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
                : base(conParams, subParams)
            {
            }

            protected override string GetMediaPath() => "/mjpg/video.mjpg";

            protected override void ProcessChunk(Basic.Data.ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
            {
                PushFrame(new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(chunk.Buffer, chunk.BeginOffset, chunk.Length)) { TimeStamp = DateTime.UtcNow });
            }
        }

        [Fact]
        public void CameraStreamConnectsToTheCameraAndGivesItsJpegFramesOnTheMainStream()
        {
            int port;
            var listener = MjpegCamera(out port);
            var host = new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streams-log-" + Guid.NewGuid().ToString("N")), "Cameras"));
            new BasicPlugin().Initialize(host);
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var frames = new List<NewRawFrameEventArgs>();
            var events = new List<RawEvent>();
            var twoFrames = new ManualResetEventSlim();
            var stream = new MjpegCameraStream(conParams, new SubStreamParameters(StreamTypes.Main));
            stream.RawFrameReceived += (sender, e) =>
            {
                lock (frames)
                {
                    frames.Add(e);
                    if (frames.Count == 2)
                        twoFrames.Set();
                }
            };
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            try
            {
                stream.SwitchToFastRetry();
                stream.StartSessionInternal();
                Assert.True(twoFrames.Wait(20000));
                Assert.True(stream.IsConnected);
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                listener.Stop();
            }

            lock (frames)
            {
                Assert.All(frames, f => Assert.Equal(ChannelStreamTypes.Primary, f.StreamType));
                Assert.Equal(Jpeg1, Bytes(frames[0].Frame.UndecodedRefData));
                Assert.Equal(Jpeg2, Bytes(frames[1].Frame.UndecodedRefData));
            }
            lock (events)
            {
                Assert.IsType<ConnectionAttemptDeviceEvent>(events[0]);
                Assert.Contains(events, e => e is EstablishedPhysicalConnectionDeviceEvent);
            }
        }

        [Fact]
        public void CameraStreamThatIsRefusedItsCredentialsReportsUnauthorizedAndDoesNotConnect()
        {
            // A camera that answers every request with 401, whatever credentials it is sent.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            stream.Read(new byte[4096], 0, 4096);
                            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"cam\"\r\nContent-Length: 0\r\n\r\n"));
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "streams-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "wrong", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var refused = new ManualResetEventSlim();
            var stream = new MjpegCameraStream(conParams, new SubStreamParameters(StreamTypes.Main));
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event is UnauthorizedErrorDeviceEvent)
                    refused.Set();
            };
            try
            {
                stream.SwitchToFastRetry();
                stream.StartSessionInternal();
                Assert.True(refused.Wait(20000));
                Assert.False(stream.IsConnected);
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                listener.Stop();
            }
        }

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

        // A camera of the base as its derived cameras make it: the picture address set in the constructor.
        private class ImageCamera : JpegStreamProviderBase
        {
            public ImageCamera(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
            {
                ContentBase = "http://" + conParams.Address + "/image";
            }
        }

        [Fact]
        public void JpegStreamProviderStreamsEachPictureOfTheHttpStreamAsAFrame()
        {
            var picture = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "image/jpeg", picture, new[] { "GET /image HTTP/1.1" });
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "http-stream-provider-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new ImageCamera(conParams, new SubStreamParameters(StreamTypes.Main));
                var frames = new List<RawMJPEGFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((RawMJPEGFrame)args.Frame); };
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
                lock (requests) Assert.Equal("GET /image HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        internal static List<RawMJPEGFrame> Play(string typeName, TcpListener camera, bool multiChannel, int channel)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "http-stream-provider-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, channel, Guid.Empty, multiChannel, false, false, false,
                "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(StreamTypes.Main));
            var frames = new List<RawMJPEGFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((RawMJPEGFrame)args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
            }
            return frames;
        }

        internal static void AssertPicture(RawMJPEGFrame frame)
        {
            var data = frame.UndecodedRefData;
            Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
        }

        // /mjpeg.cgi answered with multipart/x-mixed-replace: each part's JPEG comes out as one MJPEG frame.
        [Fact]
        public void MjpegFrameReceiverDeliversEachPartOfTheMultipartStreamAsAFrame()
        {
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part, new[] { "GET /mjpeg.cgi HTTP/1.1" });
            try
            {
                var frames = Play("MjpegFrameReceiver", camera, false, 1);
                lock (frames) AssertPicture(frames[1]);
                lock (requests) Assert.Equal("GET /mjpeg.cgi HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // NovusMjpegStream (the Novus 2DN cameras' MJPEG): the MJPEG port asked of the camera, the pictures of the
        // multipart stream on that port cut by their Content-Length and handed on.
        [Fact]
        public void NovusMjpegStreamReadsThePicturesOnTheReportedPort()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
            var multipart = new List<byte>();
            for (int i = 0; i < 3; i++)
            {
                multipart.AddRange(part);
                multipart.AddRange(jpeg);
                multipart.AddRange(Encoding.ASCII.GetBytes("\r\n"));
            }
            TcpListener camera = null;
            camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/admin/param.cgi")
                ? Encoding.ASCII.GetBytes("Network.HTTP.MjpegPort=" + ((IPEndPoint)camera.LocalEndpoint).Port + "\r\n")
                : multipart.ToArray(), requests);
            var stream = new NovusMjpegStream(DeviceStreamsTests.CameraWithPorts(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0]);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort ", requests[0]);
                    Assert.StartsWith("GET / ", requests[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }

        // ImageCameraStream on its own base MarkerBoundedStream: it asks /image on the channel's address and cuts the
        // reply's body into JPEG frames between the SOI (FF D8) and EOI (FF D9) markers, with no multipart parts.
        [Fact]
        public void ImageCameraStreamCutsTheRawJpegReplyAtItsMarkers()
        {
            PluginFactory.GetDeviceRegistry();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 1, 0xFF, 0xD9 };
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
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
                        byte[] h = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: image/jpeg\r\n\r\n");
                        s.Write(h, 0, h.Length);
                        for (int i = 0; i < 3; i++)
                            s.Write(jpeg, 0, jpeg.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1,
                Guid.Empty, false, false, false, false, "admin", "secret", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            IpDevicesCommon.SystemStarted = true;
            var stream = new ImageCameraStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var frames = new List<Gardalor.Frames.RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0]);
                    var data = frames[0].UndecodedRefData;
                    Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /image", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
        }
    }
}
