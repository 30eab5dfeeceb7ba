using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The TrendNet plug-in (TrendNetPlugin) loaded by the server's plug-in host, and a TTV-IP572P channel's H.264 second
    // stream (H264CameraStream2: D-Link packets over HTTP) made through the registry as the server makes it, against a
    // stand-in web camera on 127.0.0.1. The TrendNet drivers of 006_MideDor/src (DevCon/<vendor>, and those on the HTTP
    // stream bases) made directly, each against a stand-in camera on 127.0.0.1 (Camera answers one GET with a multipart
    // reply of the given parts); among them AudioReceiver, a sound stream over its HTTP form (AudioFrameReceiverBase on
    // FrameProviderBase2, the base many 006 streams name, on 003's LegacyFrameProvider), against a stand-in camera
    // that serves /audiocontrol.cgi and /audio.cgi.
    [Collection("LogFacade.LogManager")]
    public class TrendNetPluginTests
    {
        private static readonly Guid Tvip572p = new Guid("22A85A9C-6411-497C-B3A5-1E15D7ECCDE2");

        [Fact]
        public void ServersPluginHostRegistersTheTrendNetTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("TrendNet TTV-IP572P", registry.DevTypes[Tvip572p].DevTypeBrandName + " " + registry.DevTypes[Tvip572p].DevTypeModelName);
            Assert.Equal("TV-IP672WI", registry.DevTypes[new Guid("A32F89AE-2616-4C26-A436-A9E0A5839151")].DevTypeModelName);
        }

        // The TV-IP301W's settings (Mpeg4CameraSource for MJPEG, HexMpeg4Source for MPEG-4): with only the resolution not
        // taken from the camera, one form POST to config_video.cgi sets f_Resolution by the size's band (640x480 and up
        // 7, 320x240 up to it 8).
        [Theory]
        [InlineData(VideoStreamFormats.MJPEG, 640, 480, "7")]
        [InlineData(VideoStreamFormats.MPEG4, 320, 240, "8")]
        public void Tvip301wSettingsPostTheResolutionCodeOfTheSize(VideoStreamFormats format, int width, int height, string code)
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1,
                    new Guid(TrendNetPlugin.Tvip301wTypeId), false, false, false, false, "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = format, VideoResolution = new System.Drawing.Size(width, height),
                    IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true
                };
                Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[new Guid(TrendNetPlugin.Tvip301wTypeId)].SetDeviceParameters(conParams, subParams));
                lock (requests)
                {
                    var request = Assert.Single(requests);
                    Assert.StartsWith("POST /config_video.cgi ", request);
                    Assert.EndsWith("\r\n\r\nf_Resolution=" + code, request);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // One D-Link packet: a 40-byte header (the tag 0x1F5 big-endian in bytes 0-3, the payload's length little-endian in
        // bytes 8-11), then the payload.
        private static byte[] Packet(byte[] payload)
        {
            var p = new byte[40 + payload.Length];
            p[2] = 0x01; p[3] = 0xF5;
            BitConverter.GetBytes(payload.Length).CopyTo(p, 8);
            payload.CopyTo(p, 40);
            return p;
        }

        [Fact]
        public void H264SecondStreamOfATtvIp572pChannelAsksForProfileTwoAndDeliversAKeyFrame()
        {
            byte[] au = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80,
                0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/video/ACVS-H264.cgi") ? Packet(au) : new byte[0], requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "trendnet", DevTypeId = Tvip572p, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }, UseAlternativeStream = true,
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamB);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            Assert.IsType<MideDor.DevCon.Trendnet.Basic.PhysicalDevices.H264CameraStream2>(driver);
            lock (requests) Assert.StartsWith("GET /video/ACVS-H264.cgi?profileid=2 ", requests.First(r => r.Contains("ACVS")));
            lock (frames)
            {
                Assert.Equal(ChannelStreamTypes.SubStreamB, frames[0].StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
        }

        // The generic TV-IPxxx type's pan/tilt device: a diagonal step is two posts to the camera's pan/tilt control page,
        // one a direction (right for a positive horizontal step, down for a negative vertical one).
        [Fact]
        public void PanTiltDeviceSendsADiagonalStepAsTwoMoves()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                new PanTiltDevice("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "admin", "secret").StepMove(3, -2);
            }
            finally
            {
                camera.Stop();
            }
            lock (requests)
                Assert.Equal(new[] { "POST /admin/ptctl.cgi?move=right", "POST /admin/ptctl.cgi?move=down" },
                    requests.Select(r => r.Substring(0, r.IndexOf(" HTTP/"))).Distinct().ToArray());
        }

        internal static TcpListener Camera(List<string> requests, params byte[][] parts)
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
                            h = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + p.Length + "\r\n\r\n");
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

        internal static ConnectionParameters Params(TcpListener listener)
        {
            new BasicPlugin().Initialize(new Gardalor.ServerPluginHost(new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "trend-net-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        internal static List<RawFrame> Run(CameraStreamBase stream, TcpListener listener, int count)
        {
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= count; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
            return frames;
        }

        internal static byte[] Bytes(RawFrame f)
        {
            byte[] b = new byte[f.UndecodedRefData.Length];
            Buffer.BlockCopy(f.UndecodedRefData.Buffer, f.UndecodedRefData.Offset, b, 0, b.Length);
            return b;
        }

        // Trendnet MjpegCameraStream: the channel's extra stream asks for the camera's second profile.
        [Fact]
        public void TrendnetMjpegStreamAsksForProfileTwoOnTheExtraStreamAndDeliversTheJpegs()
        {
            byte[] jpeg = new byte[4000];
            jpeg[0] = 0xFF; jpeg[1] = 0xD8; jpeg[3998] = 0xFF; jpeg[3999] = 0xD9;
            var requests = new List<string>();
            var listener = Camera(requests, jpeg);
            var stream = new MideDor.DevCon.Trendnet.Basic.PhysicalDevices.MjpegCameraStream(Params(listener),
                new SubStreamParameters(Gardalor.StreamTypes.Extra));
            var frames = Run(stream, listener, 1);
            lock (requests) Assert.StartsWith("GET /video/mjpg.cgi?profileid=2 ", requests[0]);
            Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0]);
            Assert.Equal(jpeg, Bytes(frames[0]));
        }

        // Trendnet MotionEventStream (on TcpStreamBase): GET /cgi/web_event.cgi over a plain socket with the
        // credentials sent up front; the camera's "motion_detected_1" lines become motion over the whole frame and its end.
        [Fact]
        public void TrendnetMotionEventStreamTurnsTheCamerasEventLinesIntoMotionEvents()
        {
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
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\nmotion_detected_1=on\r\n\r\nmotion_detected_1=off\r\n\r\n");
                        s.Write(reply, 0, reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var stream = new MideDor.DevCon.Trendnet.Basic.PhysicalDevices.MotionEventStream(Params(listener),
                new SubStreamParameters(Gardalor.StreamTypes.Main));
            var events = new List<object>();
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e.Event is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent)
                    lock (events) events.Add(e.Event);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
            lock (requests)
            {
                Assert.StartsWith("GET /cgi/web_event.cgi HTTP/1.1\r\n", requests[0]);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", requests[0]);
            }
            lock (events)
            {
                Assert.IsType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>(events[0]);
                Assert.IsType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>(events[1]);
            }
        }

        private static byte[] Jpeg(byte fill, int length)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++) b[i] = fill;
            b[0] = 0xFF; b[1] = 0xD8; b[length - 2] = 0xFF; b[length - 1] = 0xD9;
            return b;
        }

        // MjpegCameraSource2 (on MjpegStreamBase4 / HttpStreamSourceBase3): asks for /mjpeg.cgi and cuts the camera's
        // multipart reply into its JPEGs by each part's Content-Length.
        [Fact]
        public void MjpegCameraSource2AsksForMjpegCgiAndDeliversTheMultipartJpegs()
        {
            byte[][] jpegs = { Jpeg(4, 3000), Jpeg(5, 9000) };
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
                        var reply = new MemoryStream();
                        byte[] h = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace;boundary=frame\r\n\r\n");
                        reply.Write(h, 0, h.Length);
                        foreach (byte[] j in jpegs)
                        {
                            h = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + j.Length + "\r\n\r\n");
                            reply.Write(h, 0, h.Length);
                            reply.Write(j, 0, j.Length);
                            reply.Write(new byte[] { 13, 10 }, 0, 2);
                        }
                        s.Write(reply.ToArray(), 0, (int)reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();

            new BasicPlugin().Initialize(new Gardalor.ServerPluginHost(new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "trend-net-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = new MjpegCameraSource2(conParams, new SubStreamParameters(Gardalor.StreamTypes.Main));
            var frames = new List<byte[]>();
            stream.RawFrameReceived += (sender, args) =>
            {
                var f = args.Frame;
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(f);
                byte[] b = new byte[f.UndecodedRefData.Length];
                Buffer.BlockCopy(f.UndecodedRefData.Buffer, f.UndecodedRefData.Offset, b, 0, b.Length);
                lock (frames) frames.Add(b);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                lock (requests) Assert.StartsWith("GET /mjpeg.cgi ", requests[0]);
                Assert.Equal(jpegs[0], frames[0]);
                Assert.Equal(jpegs[1], frames[1]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
        }

        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        private static CameraStreamBase CreateStream(string typeName, string address)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "trend-net-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams,
                new SubStreamParameters(StreamTypes.Main));
        }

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
            string request = Encoding.ASCII.GetString(bytes.ToArray());
            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
            return request + Encoding.ASCII.GetString(content);
        }

        // The camera: each connection on its own thread; /audio.cgi answers with a 44-byte header and then 256-byte blocks
        // of samples (block k filled with k) until the client hangs up (or with the given status); every other request
        // gets "OK".
        private static TcpListener AudioCamera(List<string> requests, string audioStatus = "200 OK")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                {
                                    string request = ReadRequest(stream);
                                    if (request == null)
                                        return;
                                    lock (requests) requests.Add(request);
                                    if (request.StartsWith("GET /audio.cgi"))
                                    {
                                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + audioStatus + "\r\nContent-Type: audio/wav\r\nConnection: close\r\n\r\n");
                                        stream.Write(head, 0, head.Length);
                                        if (!audioStatus.StartsWith("200"))
                                            return;
                                        stream.Write(new byte[44], 0, 44);
                                        for (byte k = 1; ; k++)
                                        {
                                            var block = Enumerable.Repeat(k, 256).ToArray();
                                            stream.Write(block, 0, block.Length);
                                            Thread.Sleep(20);
                                        }
                                    }
                                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                                    stream.Write(answer, 0, answer.Length);
                                }
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // AudioReceiver: the camera is unmuted (AudioMute=0 posted) before the sound is asked for; the 44-byte header is
        // skipped, each 256-byte block is one 16 kHz 16-bit mono PCM frame; the stop mutes the camera again.
        [Fact]
        public void AudioReceiverUnmutesTheCameraThenDeliversItsPcmBlocksAndMutesItAtTheStop()
        {
            var requests = new List<string>();
            var camera = AudioCamera(requests);
            var frames = new List<RawPCMFrame>();
            try
            {
                var driver = CreateStream("AudioReceiver", "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((RawPCMFrame)args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }

                RawPCMFrame first;
                lock (frames) first = frames[0];
                Assert.Equal(16000, first.SamplesPerSecond);
                Assert.Equal(16, first.BitsPerSample);
                Assert.Equal(1, first.Channels);
                Assert.Equal(GBitOrder.LittleEndian, first.BitOrder);
                Assert.Equal(256, first.UndecodedRefData.Length);
                Assert.Equal(1, first.UndecodedRefData.Buffer[first.UndecodedRefData.Offset]);

                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.EndsWith("AudioMute=1")); }, 10000));
                lock (requests)
                {
                    Assert.StartsWith("POST /audiocontrol.cgi ", requests[0]);
                    Assert.EndsWith("AudioMute=0", requests[0]);
                    Assert.StartsWith("GET /audio.cgi ", requests[1]);
                    Assert.StartsWith("POST /audiocontrol.cgi ", requests.Last());
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // A camera refusing the sound with 401: the channel is told its login is refused (the base's open lets the
        // WebException through to the channel's connect), and no frame comes.
        [Fact]
        public void AudioReceiverRefusedByTheCameraReportsTheLoginRefusedAndDeliversNothing()
        {
            var requests = new List<string>();
            var camera = AudioCamera(requests, "401 Unauthorized");
            try
            {
                var driver = CreateStream("AudioReceiver", "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
                int received = 0;
                var refused = new ManualResetEventSlim();
                driver.RawFrameReceived += (sender, args) => Interlocked.Increment(ref received);
                driver.EventReceived += (sender, args) => { if (args.Event is Gardalor.IpDevices.Events.UnauthorizedErrorDeviceEvent) refused.Set(); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(refused.Wait(10000));
                    Assert.Equal(0, Volatile.Read(ref received));
                    Assert.False(driver.IsConnected);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
