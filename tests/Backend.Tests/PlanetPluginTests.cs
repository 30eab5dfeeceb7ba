using System;
using System.Collections.Generic;
using System.IO;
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
    // The Planet plug-in (006 PlanetCameraPlugin.cs) loaded by the server's plug-in host, and its ICA-110 and ICA-HM230
    // drivers streaming from a stand-in camera on 127.0.0.1 through a channel of their types.
    [Collection("LogFacade.LogManager")]
    public class PlanetPluginTests
    {
        private const string Hm230Type = "2872C5B1-4CB6-4958-83C9-DD0D8B1047EF";

        private const string Ica110Type = "ECBD8AFE-1BAE-498B-A8C9-F314254813B7";

        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };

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

        // A camera's HTTP server on loopback: notes each request and answers it through the given handler, one
        // connection after another, until the test stops the listener.
        private static TcpListener Camera(List<string> requests, Action<string, Stream> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            lock (requests) requests.Add(request);
                            try { answer(request, stream); } catch (IOException) { } // the driver hung up
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Reply(Stream stream, string contentType, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        // Starts the channel's main stream and waits for its first frame.
        private static void StreamFirstFrame(TcpListener camera, string type, VideoStreamFormats format, Action<CameraStreamBase, NewRawFrameEventArgs> check)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(type),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format },
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames) check(driver, frames[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        [Fact]
        public void ServersPluginHostRegistersThePlanetTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Planet ICA-HM230", types[new Guid(Hm230Type)].DevTypeBrandName + " " + types[new Guid(Hm230Type)].DevTypeModelName);
            Assert.Equal("ICA-700, HM130", types[new Guid("C527DCA6-EB1C-40FA-82D5-E0E6B8AF1EF8")].DevTypeModelName);
            Assert.Equal("ICA-HM835", types[new Guid("42D18AD4-CD20-453D-9BCF-B101AC867205")].DevTypeModelName);
            Assert.Equal("ICA-110", types[new Guid(Ica110Type)].DevTypeModelName);
        }

        // HTTP/JPEG: the ICA-110 channel reads the camera's frame rate from its video settings page, then asks for one
        // picture at a time (/goform/video2, the login sent with the first request) and gives each to the main stream.
        [Fact]
        public void Ica110ChannelStreamsTheCamerasPictures()
        {
            var requests = new List<string>();
            var camera = Camera(requests, (request, stream) =>
            {
                if (request.StartsWith("GET /config/tcfg_video.asp "))
                    Reply(stream, "text/html", Encoding.ASCII.GetBytes("<input name=f_VIDEO_FRAMERATE value=3 checked>25</input>"));
                else
                    Reply(stream, "image/jpeg", Jpeg);
            });
            StreamFirstFrame(camera, Ica110Type, VideoStreamFormats.MJPEG, (driver, frame) =>
            {
                Assert.Equal("HttpJpegFrameProvider", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /config/tcfg_video.asp ", requests[0]);
                    var picture = requests.First(r => r.StartsWith("GET /goform/video2 "));
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), picture);
                }
            });
        }

        // A picture answered with 503 (the camera busy) is a skipped frame: the stream goes on and gives the next one.
        [Fact]
        public void Ica110ChannelSkipsAPictureTheCameraAnswersBusy()
        {
            var requests = new List<string>();
            int pictures = 0;
            var camera = Camera(requests, (request, stream) =>
            {
                if (request.StartsWith("GET /config/tcfg_video.asp "))
                    Reply(stream, "text/html", Encoding.ASCII.GetBytes("<input name=f_VIDEO_FRAMERATE value=3 checked>25</input>"));
                else if (Interlocked.Increment(ref pictures) == 1)
                {
                    var busy = Encoding.ASCII.GetBytes("HTTP/1.0 503 Service Unavailable\r\nContent-Length: 0\r\n\r\n");
                    stream.Write(busy, 0, busy.Length);
                }
                else
                    Reply(stream, "image/jpeg", Jpeg);
            });
            StreamFirstFrame(camera, Ica110Type, VideoStreamFormats.MJPEG, (driver, frame) =>
            {
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                lock (requests) Assert.True(requests.Count(r => r.StartsWith("GET /goform/video2 ")) >= 2);
            });
        }

        // HTTP/MJPEG: the ICA-HM230 channel with the MJPEG format reads the camera's picture stream at /mjpg/video.mjpg
        // and cuts each picture out of it.
        [Fact]
        public void Hm230ChannelStreamsTheCamerasMjpeg()
        {
            var requests = new List<string>();
            var camera = Camera(requests, (request, stream) =>
            {
                var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=push\r\n\r\n");
                stream.Write(head, 0, head.Length);
                var part = Encoding.ASCII.GetBytes("--push\r\nContent-Type: image/jpeg\r\n\r\n").Concat(Jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                for (;; Thread.Sleep(50))
                    stream.Write(part, 0, part.Length);
            });
            StreamFirstFrame(camera, Hm230Type, VideoStreamFormats.MJPEG, (driver, frame) =>
            {
                Assert.IsType<MjpegHttpSubStream>(driver);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /mjpg/video.mjpg ", requests[0]);
            });
        }
    }
}
