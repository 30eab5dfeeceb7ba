using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The K&D plug-in (KdPlugin, MacroscopPlugin4.cs) loaded by the server's plug-in host; an MJPEG channel of its type
    // made through the registry as the server makes it reads the data port off a stand-in camera's login page and
    // streams from a stand-in data port (FrameStreamClient), both on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class KdPluginTests
    {
        // The K&D camera's data port as FrameStreamClient (FrameStreamClient.2.cs) speaks it: two logins of 112 bytes, each
        // answered by 296 bytes (the first with the key of the second after byte 32); then one packet: packet header
        // (0x4567, fragment 0 in bytes 8-11), frame header (subtype 14, data length = 32-byte descriptor + picture), the
        // length of what follows, the frame header again, the descriptor, the picture.
        private static TcpListener KdDataPort(byte[] jpeg, List<int> logins)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (int step = 0; step < 2; step++)
                    {
                        var client = listener.AcceptTcpClient();
                        var stream = client.GetStream();
                        for (int n = 0, read; n < 112; n += read)
                            if ((read = stream.Read(new byte[112], 0, 112 - n)) < 1) throw new InvalidOperationException("closed");
                        lock (logins) logins.Add(step);
                        var answer = new byte[296];
                        System.Text.Encoding.ASCII.GetBytes("key").CopyTo(answer, 32);
                        stream.Write(answer, 0, answer.Length);
                        if (step == 0) continue;
                        var frameHeader = new byte[12];
                        frameHeader[3] = 14;
                        BitConverter.GetBytes(32 + jpeg.Length).CopyTo(frameHeader, 4);
                        var packet = new byte[16 + 12 + 4 + 12 + 32 + jpeg.Length];
                        BitConverter.GetBytes(0x4567).CopyTo(packet, 0);
                        frameHeader.CopyTo(packet, 16);
                        BitConverter.GetBytes(12 + 32 + jpeg.Length).CopyTo(packet, 28);
                        frameHeader.CopyTo(packet, 32);
                        jpeg.CopyTo(packet, 76);
                        stream.Write(packet, 0, packet.Length);
                        while (stream.Read(new byte[1], 0, 1) > 0) { }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The K&D plug-in (KdPlugin, MacroscopPlugin4.cs): an MJPEG KD-HA11XC72 channel (MjpegPortProbingProvider on
        // FrameStreamClient) reads the data port off the camera's /login.asp, logs in there in two steps and hands on the
        // JPEG of the first packet.
        [Fact]
        public void KdChannelLogsInOnThePortOfItsLoginPageAndStreamsItsPicture()
        {
            var kd = new Guid("808B6819-3961-4D14-B105-4461670F1E8B");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("K&D KD-HA11XC72", registry.DevTypes[kd].DevTypeBrandName + " " + registry.DevTypes[kd].DevTypeModelName);

            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 4, 5, 6, 0xFF, 0xD9 };
            var logins = new List<int>();
            var requests = new List<string>();
            var data = KdDataPort(jpeg, logins);
            int dataPort = ((IPEndPoint)data.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => path == "/login.asp"
                ? "<script>\r\ndocument.fmlogin.port.options[0]=new Option('" + dataPort + "','" + dataPort + "');\r\n</script>\r\n" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "kd", DevTypeId = kd, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MjpegPortProbingProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    var picture = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame).UndecodedRefData;
                    Assert.Equal(jpeg, picture.Buffer.Skip(picture.Offset).Take(picture.Length).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                data.Stop();
                camera.Stop();
            }
            lock (logins) Assert.Equal(new[] { 0, 1 }, logins);
        }
    }
}
