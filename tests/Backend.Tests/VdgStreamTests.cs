using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The VDG HTTP stream (VdgStreamReceiver = the built VdgClient) under FrameSourceBase and the drivers of
    // 006_MideDor/src on it (H264CameraSource, MjpegCameraSource, AudioStreamProvider5), against a stand-in camera on
    // 127.0.0.1: the codec asked of /GetMultimedia.cgi, then the VDG packets of /GetStream.cgi.
    [Collection("LogFacade.LogManager")]
    public class VdgStreamTests
    {
        private static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10,
        };

        // One VDG packet: the 20-byte header (the sync bytes "3297", the channel id at 5, the payload length in bits 1..24
        // from byte 12) and the payload.
        private static byte[] VdgPacket(byte channel, byte[] payload)
        {
            var packet = new byte[20 + payload.Length];
            new byte[] { 51, 50, 57, 55 }.CopyTo(packet, 0);
            packet[5] = channel;
            packet[12] = (byte)((payload.Length & 0x7F) << 1);
            packet[13] = (byte)(payload.Length >> 7);
            packet[14] = (byte)(payload.Length >> 15);
            payload.CopyTo(packet, 20);
            return packet;
        }

        private static CameraStreamBase Start(TcpListener camera, List<Gardalor.Frames.RawFrame> frames)
        {
            return Start(camera, frames, (conParams, subParams) => new H264CameraSource(conParams, subParams));
        }

        private static CameraStreamBase Start(TcpListener camera, List<Gardalor.Frames.RawFrame> frames, Func<ConnectionParameters, SubStreamParameters, CameraStreamBase> make)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "vdg-stream-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = make(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            return driver;
        }

        // A camera reporting H.264 on channel 0 is read from /GetStream.cgi?Video=0: the sound (5) and other (0) packets
        // are passed over, the video packet (channel 1) comes out as a key frame of its NAL units.
        [Fact]
        public void H264CameraSourceStreamsTheVideoPacketsOfTheH264Channel()
        {
            var requests = new List<string>();
            var stream = VdgPacket(5, new byte[] { 1, 2, 3 }).Concat(VdgPacket(0, new byte[] { 9 })).Concat(VdgPacket(1, AnnexB)).ToArray();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=H264<br>") : stream, requests);
            var frames = new List<Gardalor.Frames.RawFrame>();
            try
            {
                var driver = Start(camera, frames);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0];
                var data = Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(first).UndecodedRefData;
                Assert.Equal(AnnexB, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests)
                {
                    Assert.StartsWith("GET /GetMultimedia.cgi?CH=0 ", requests[0]);
                    Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[1]);
                    Assert.Contains("\r\nAuthorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // MjpegCameraSource: a camera reporting MJPEG on channel 0 is read from /GetStream.cgi?Video=0, each video packet
        // (channel 4) a picture.
        [Fact]
        public void MjpegCameraSourceStreamsEachVideoPacketAsAPicture()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 1, 2, 3, 0xFF, 0xD9 };
            var stream = VdgPacket(1, new byte[] { 7 }).Concat(VdgPacket(4, jpeg)).ToArray();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/GetMultimedia.cgi") ? Encoding.ASCII.GetBytes("Mode=MJPEG<br>") : stream, requests);
            var frames = new List<Gardalor.Frames.RawFrame>();
            try
            {
                var driver = Start(camera, frames, (conParams, subParams) => new MjpegCameraSource(conParams, subParams));
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0];
                var data = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(first).UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Video=0 ", requests[1]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // AudioStreamProvider5: /GetStream.cgi?Audio=0; the sound header (channel 0: codec 2, rate 0) names the codec of the
        // sound packets (channel 5) that follow: G.711 mu-law at 8 kHz.
        [Fact]
        public void AudioStreamProviderDecodesSoundPacketsWithTheCodecOfTheHeader()
        {
            var requests = new List<string>();
            var header = new byte[21];
            header[18] = 2; // G.711 mu-law
            var sound = Enumerable.Range(0, 160).Select(i => (byte)i).ToArray(); // one G.711 frame: 20 ms at 8 kHz
            var stream = VdgPacket(0, header).Concat(VdgPacket(5, sound)).ToArray();
            var camera = StandInCameras.HttpCamera(path => stream, requests);
            var frames = new List<Gardalor.Frames.RawFrame>();
            try
            {
                var driver = Start(camera, frames, (conParams, subParams) => new AudioStreamProvider5(conParams, subParams));
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                Gardalor.Frames.RawFrame first;
                lock (frames) first = frames[0];
                var data = Assert.IsAssignableFrom<Gardalor.Frames.Sound.RawG711UFrame>(first).UndecodedRefData;
                Assert.Equal(sound, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /GetStream.cgi?Audio=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A camera reporting another codec on the channel is not opened: the stream is never asked for.
        [Fact]
        public void H264CameraSourceDoesNotOpenAChannelOfAnotherCodec()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "Mode=MJPEG<br>", requests);
            var frames = new List<Gardalor.Frames.RawFrame>();
            try
            {
                var driver = Start(camera, frames);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 0; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                    Assert.All(requests, r => Assert.StartsWith("GET /GetMultimedia.cgi?CH=0 ", r));
                lock (frames) Assert.Empty(frames);
            }
            finally
            {
                camera.Stop();
            }
        }

        // VdgClient (FrameStreamReader2 on the built FrameBufferReader): opens the camera's HTTP stream with Basic login and
        // hands each packet's payload to the subscriber of its channel; packets of other channels are dropped.
        [Fact]
        public void VdgClientDeliversThePayloadsOfItsVideoChannel()
        {
            byte[] a = new byte[300], b = new byte[50], c = new byte[1000];
            for (int i = 0; i < c.Length; i++) { c[i] = (byte)i; if (i < a.Length) a[i] = (byte)(255 - i); }
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string request = null;
            new Thread(() =>
            {
                try
                {
                    using (var cl = listener.AcceptTcpClient())
                    using (var s = cl.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int x = s.ReadByte();
                            if (x < 0) break;
                            head.Add((byte)x);
                        }
                        request = Encoding.ASCII.GetString(head.ToArray());
                        byte[] h = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                        s.Write(h, 0, h.Length);
                        foreach (byte[] p in new[] { VdgPacket(1, a), VdgPacket(9, b), VdgPacket(1, c) })
                            s.Write(p, 0, p.Length);
                        Thread.Sleep(3000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();

            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new VdgClient(new NetworkCredential("admin", "secret"), "1", port, "http://127.0.0.1:" + port + "/vdg",
                false, MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoOnly, new byte[] { 1 });
            var video = new List<byte[]>();
            var cancel = new CancellationTokenSource();
            try
            {
                Assert.True(client.Connect());
                new Thread(() =>
                {
                    try { client.StartReceiving(v => { lock (video) video.Add(v); }, v => { }, v => { }, v => { }, cancel.Token); }
                    catch (Exception) { } // the camera closed the stream
                }) { IsBackground = true }.Start();
                Assert.True(SpinWait.SpinUntil(() => { lock (video) return video.Count >= 2; }, 10000));
                Assert.StartsWith("GET /vdg ", request);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), request);
                lock (video)
                {
                    Assert.Equal(2, video.Count);
                    Assert.Equal(a, video[0]);
                    Assert.Equal(c, video[1]);
                }
            }
            finally
            {
                cancel.Cancel();
                client.Cancel();
                listener.Stop();
            }
        }
    }
}
