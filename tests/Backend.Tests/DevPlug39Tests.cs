using System;
using System.Collections.Generic;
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
    // Issues 24, 29-31 (part devPlug39, session 21): the Corum plug-in loaded by the server's plug-in host, and a channel
    // of its type streaming H.264 from a stand-in camera on 127.0.0.1 through H264CameraStream.
    [Collection("LogFacade.LogManager")] // the plug-in and its drivers log through the host's camera log manager
    public class DevPlug39Tests
    {
        private static readonly Guid CorumType = new Guid("26209F25-0964-4A77-8003-059C0576F044");

        [Fact]
        public void ServersPluginHostRegistersTheCorumType()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[CorumType];
            Assert.Equal("Corum CS-xxx", type.DevTypeBrandName + " " + type.DevTypeModelName);
        }

        // A stand-in camera: answers the first request with a multipart reply whose parts are the given H.264 access
        // units, typed video/h264, and keeps the connection open.
        private static TcpListener Camera(List<string> requests, params byte[][] parts)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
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
                        var reply = new MemoryStream();
                        byte[] h = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace;boundary=frame\r\n\r\n");
                        reply.Write(h, 0, h.Length);
                        foreach (byte[] p in parts)
                        {
                            h = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: video/h264\r\nContent-Length: " + p.Length + "\r\n\r\n");
                            reply.Write(h, 0, h.Length);
                            reply.Write(p, 0, p.Length);
                            reply.Write(new byte[] { 13, 10 }, 0, 2);
                        }
                        s.Write(reply.ToArray(), 0, (int)reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The type's video format Jpeg maps the server's main stream to H264CameraStream; with the channel's sound on it
        // asks /h264?audioin=on on the channel's address and hands each part of the multipart reply typed video/h264,
        // a whole access unit, to the server's main stream as an H.264 frame.
        [Fact]
        public void CorumChannelStreamsTheCamerasH264FromH264Path()
        {
            var au = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            var requests = new List<string>();
            var camera = Camera(requests, au, au);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = CorumType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<H264CameraStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.StartsWith("GET /h264?audioin=on", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
