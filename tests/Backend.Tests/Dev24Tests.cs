using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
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
    // Issue 24 (part dev24): the camera plug-ins of 006's top-level files that came in with the framework's shared
    // names, loaded by the server's plug-in host, and a driver of one of them streaming from a stand-in camera on
    // 127.0.0.1 through a channel of its type.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class Dev24Tests
    {
        private const string MicronetType = "12C3CF1B-828E-48C8-AAE8-8B46386A62FB";
        private const string SampleReaderType = "DFDD0946-FDDE-43D0-BE8C-9E5AA490BA28";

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

        // A camera's /mjpeg.cgi on loopback: notes the request and answers with a multipart stream whose parts each give
        // their length (Content-Length), a JPEG part every 50 ms until the driver hangs up.
        private static TcpListener MjpegCgiCamera(byte[] jpeg, List<string> requests)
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
                        lock (requests) requests.Add(ReadRequest(stream));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n")
                            .Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                        for (;; Thread.Sleep(50))
                            stream.Write(part, 0, part.Length);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServersPluginHostRegistersTheTypesOfTheNewPlugins()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var info = registry.DevTypes[new Guid(MicronetType)];
            Assert.Equal("Micronet SP5510K-V3", info.DevTypeBrandName + " " + info.DevTypeModelName);
            info = registry.DevTypes[new Guid(SampleReaderType)];
            Assert.Equal("Sample Reader Sample Reader", info.DevTypeBrandName + " " + info.DevTypeModelName);
        }

        // HTTP/MJPEG: the Micronet type's channel with the MPEG-4 format reads the camera's /mjpeg.cgi through
        // HttpMjpegStream (JpegStreamSource's header-framed reader) and gives each JPEG part to the server's main stream.
        [Fact]
        public void MicronetChannelStreamsTheCamerasJpegParts()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = MjpegCgiCamera(jpeg, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(MicronetType),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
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
                NewRawFrameEventArgs frame;
                lock (frames) frame = frames[0];
                Assert.IsType<HttpMjpegStream>(driver);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /mjpeg.cgi ", requests[0]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), requests[0]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    
        // Files: the sample reader's channel with the VPU format plays the pictures of the folder its settings name
        // through FileWatchFrameSource, each file (named with its time, DateTime.ToBinary after the first dot) given to
        // the server's main stream as one JPEG picture, in the order and at the spacing of their times.
        [Fact]
        public void SampleReaderChannelPlaysTheFoldersTimedPictures()
        {
            var dir = Path.Combine(Path.GetTempPath(), "dev24-samples-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var pictures = new[]
            {
                new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 },
                new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 3, 4, 0xFF, 0xD9 },
            };
            var start = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.WriteAllBytes(Path.Combine(dir, "cam." + start.AddMilliseconds(40).ToBinary()), pictures[1]);
            File.WriteAllBytes(Path.Combine(dir, "cam." + start.ToBinary()), pictures[0]);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(SampleReaderType), Ip = "127.0.0.1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.VPU, AdditionalParams = dir },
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                Assert.IsType<FileWatchFrameSource>(driver);
                lock (frames)
                    for (int i = 0; i < 2; i++)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[i].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[i].Frame);
                        var data = frames[i].Frame.UndecodedRefData;
                        Assert.Equal(pictures[i], data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                Directory.Delete(dir, true);
            }
        }
    }
}
