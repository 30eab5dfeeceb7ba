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
    // Issues 24, 29-31 (part devPlug71, session 23): the iCAM plug-in (006 IcamDevicePlugin.cs) loaded by the server's
    // plug-in host, and its MJPEG driver streaming from a stand-in camera on 127.0.0.1 through a channel of its type.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class DevPlug71Tests
    {
        private const string IcamType = "98C84BE7-8D2C-4111-B6CB-7012355529D7";
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 7, 1, 0xFF, 0xD9 };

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

        // A camera's HTTP server on loopback: notes each request and answers with an endless multipart JPEG stream.
        private static TcpListener MjpegCamera(List<string> requests)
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
                            lock (requests) requests.Add(ReadRequest(stream));
                            try
                            {
                                var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=push\r\n\r\n");
                                stream.Write(head, 0, head.Length);
                                var part = Encoding.ASCII.GetBytes("--push\r\nContent-Type: image/jpeg\r\n\r\n").Concat(Jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                                for (;; Thread.Sleep(50))
                                    stream.Write(part, 0, part.Length);
                            }
                            catch (IOException) { } // the driver hung up
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServersPluginHostRegistersTheIcamType()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[new Guid(IcamType)];
            Assert.Equal("iCAM camera", type.DevTypeBrandName + " " + type.DevTypeModelName);
        }

        // HTTP/MJPEG: an iCAM channel reads the camera's picture stream (the first-commit MjpegHttpSubStream, part twins30a:
        // /mjpg/video.mjpg on the port of the address) and cuts each picture out of it for the main stream.
        [Fact]
        public void IcamChannelStreamsTheCamerasMjpeg()
        {
            var requests = new List<string>();
            var camera = MjpegCamera(requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(IcamType),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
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
                Assert.IsType<MjpegHttpSubStream>(driver);
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /mjpg/video.mjpg ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
