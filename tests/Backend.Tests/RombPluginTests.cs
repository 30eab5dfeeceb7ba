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
    // The Romb plug-in (006 RombPlugin.cs) loaded by the server's plug-in host; its 0712 channel's MJPEG main stream
    // (MjpegStream4 on CameraStreamClient2) reads the data port off the camera's /login.asp page (DeviceStreamsTests'
    // stand-in web camera), logs in there in two steps and hands on the JPEG of the first framed packet, from a
    // stand-in camera on 127.0.0.1 speaking what CameraStreamClient2 writes and reads.
    [Collection("LogFacade.LogManager")]
    public class RombPluginTests
    {
        private static readonly Guid Romb0712 = new Guid("D9E37DD2-C965-4DB3-B7A4-A3E45FD27BE5");

        [Fact]
        public void ServersPluginHostRegistersTheRombType()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Romb 0712", types[Romb0712].DevTypeBrandName + " " + types[Romb0712].DevTypeModelName);
        }

        private static void ReadFully(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int n = 0; n < count; )
            {
                int read = stream.Read(buffer, n, count - n);
                if (read < 1) throw new InvalidOperationException("closed");
                n += read;
            }
        }

        // Two logins of 112 bytes, each answered by 296 bytes (the first with the key of the second after byte 32); then
        // one packet: packet header (0x4567, chunk 0 in bytes 8-11), frame header (subtype 14, data length = 32-byte
        // descriptor + picture), 4 bytes, the frame header again, the descriptor, the picture.
        internal static TcpListener DataPort(byte[] jpeg, List<int> logins)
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
                        ReadFully(stream, 112);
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

        [Fact]
        public void MjpegChannelLogsInOnThePortOfTheLoginPageAndStreamsItsPicture()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var logins = new List<int>();
            var requests = new List<string>();
            var data = DataPort(jpeg, logins);
            int dataPort = ((IPEndPoint)data.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => path == "/login.asp"
                ? "<script>\r\ndocument.outcfg_frm.port.options[0]=new Option('" + dataPort + "'," + dataPort + ");\r\n</script>\r\n" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "romb", DevTypeId = Romb0712, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MjpegStream4>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                    var picture = ((Gardalor.Frames.Video.RawMJPEGFrame)frames[0].Frame).UndecodedRefData;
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
