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
    // Issues 24, 29-31 (part mp30, session 24): the Sony plug-in (006 MacroscopPlugin30) loaded by the server's plug-in
    // host, and a channel of its SNC type streaming H.264 from a stand-in camera on 127.0.0.1 through SncCameraStream.
    [Collection("LogFacade.LogManager")] // the plug-in and its drivers log through the host's camera log manager
    public class DevPlug110Tests
    {
        private static readonly Guid SncType = new Guid("1F377813-9E21-4E2F-BBB8-9CB1F34CBEE3");

        [Fact]
        public void ServersPluginHostRegistersTheSixSonyTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            foreach (var id in new[] { "8105DE0F-FDFF-4925-B86A-DB1F13A2160A", "FCCA063C-E72E-415d-831B-84FDB0886FF1",
                "CA1E9B08-4DB4-4411-8744-B720DD527E35", "F6038B50-C07F-4dc5-965F-9F2A8B267148", "03C51513-AF43-4165-8D0F-E7E46EDA9466" })
                Assert.Equal("Sony", types[new Guid(id)].DevTypeBrandName);
            Assert.Equal("Sony SNC", types[SncType].DevTypeBrandName + " " + types[SncType].DevTypeModelName);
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

        // The SNC type maps the server's main stream to SncCameraStream whatever the format; H.264 with the channel's
        // sound on asks /h264?audioin=on on the channel's address and hands each part of the multipart reply typed
        // video/h264, a whole access unit, to the server's main stream as an H.264 frame.
        [Fact]
        public void SncChannelStreamsTheCamerasH264FromH264Path()
        {
            var au = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            var requests = new List<string>();
            var camera = Camera(requests, au, au);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = SncType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<SncCameraStream>(driver);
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
