using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2 (issue 29), part dev5ab (session 10): drivers of 006_MideDor/src (digits, A, B) brought in this round,
    // against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Dev5abTests
    {
        private static ConnectionParameters Camera(string address, Dictionary<int, ExternalNetworkPortInfo> ports)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-5ab-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false, "admin", "secret",
                false, false, false, false, ports, null, null, null, false, false, false);
        }

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (!Encoding.ASCII.GetString(bytes.ToArray()).EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) break;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static byte[] Padded(string text, int size)
        {
            var bytes = new byte[size];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }

        // The BVT talk-back (BvtVideoStream over BvtClient, vendor TCP): a channel's loudspeaker stream logs in on the
        // API port with the channel's credentials, opens talk with the user id the camera gave, then sends each sound
        // frame behind its 8-byte header.
        [Fact]
        public void BvtTalkBackLogsInOpensTalkWithTheUserIdAndSendsEachSoundFrameBehindItsHeader()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            var sound = new List<byte>();
            var soundDone = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        lock (requests) requests.Add(ReadRequest(stream));
                        var login = Padded("BVT/1.0 200 OK\r\ncseq: 1\r\nuserid: 42\r\n\r\n", 51);
                        stream.Write(login, 0, login.Length);
                        lock (requests) requests.Add(ReadRequest(stream));
                        var talk = Padded("BVT/1.0 200 OK\r\ncseq: 1\r\n\r\n", 540);
                        stream.Write(talk, 0, talk.Length);
                        for (int b; sound.Count < 8 + 160 && (b = stream.ReadByte()) >= 0; )
                            lock (sound) sound.Add((byte)b);
                        soundDone.Set();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();

            var camera = Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>
                { { BvtClient.ApiPortKey, new ExternalNetworkPortInfo(((IPEndPoint)listener.LocalEndpoint).Port, true) } });
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(BvtVideoStream);
            var payload = Enumerable.Range(0, 160).Select(i => (byte)i).ToArray();
            try
            {
                service.SendSound(new RawG711AFrame(new ByteArrayReference(payload)));
                Assert.True(soundDone.Wait(10000));
                lock (requests)
                {
                    Assert.Equal("LOGIN BVT/1.0\r\ncseq: 1\r\nusername: admin\r\npassword: secret\r\n\r\n", requests[0]);
                    Assert.Equal("OPENTALK BVT/1.0\r\nuserid: 42 cseq: 1\r\n\r\n", requests[1]);
                }
                lock (sound)
                {
                    Assert.Equal(new byte[] { 0xF0, 0xDE, 0xBC, 0xFA, 0x01, 0x00, 0x00, 0x04 }, sound.Take(8).ToArray());
                    Assert.Equal(payload, sound.Skip(8).ToArray());
                }
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                listener.Stop();
            }
        }

        // A camera's web server on loopback: one request a connection, answered with the text answerFor gives.
        private static TcpListener WebCamera(Func<string, string> answerFor, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            var length = System.Text.RegularExpressions.Regex.Match(request, @"Content-Length: (\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < body.Length && (n = stream.Read(body, read, body.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(body);
                            lock (requests) requests.Add(request);
                            string answer = answerFor(request);
                            var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\nContent-Length: " +
                                answer.Length + "\r\n\r\n" + answer);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // AxisFirmwareVersionProvider (the firmware version of AxisDevicePlugin's channels): the camera's parameter list
        // of the firmware group, the value after its "=".
        [Fact]
        public void AxisFirmwareVersionIsTheValueOfTheCamerasFirmwareParameter()
        {
            var requests = new List<string>();
            var web = WebCamera(request => "Properties.Firmware.Version=5.51.2", requests);
            try
            {
                var provider = new AxisFirmwareVersionProvider(Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    new Dictionary<int, ExternalNetworkPortInfo>()));
                DeviceCapabilities capabilities = null;
                Exception failure = null;
                using (var done = new ManualResetEventSlim())
                {
                    provider.BeginGetCapabilities(result =>
                    {
                        try { capabilities = provider.EndGetCapabilities(result); }
                        catch (Exception ex) { failure = ex; }
                        done.Set();
                    }, null);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                Assert.Null(failure);
                Assert.Equal("5.51.2", capabilities.FirmwareVersion);
                lock (requests)
                    Assert.StartsWith("GET /axis-cgi/admin/param.cgi?action=list&group=Properties.Firmware.Version ", requests.Single());
            }
            finally
            {
                web.Stop();
            }
        }
        // Beward N13xxx talk-back (AudioTransmitStream2, HTTP): the channel's loudspeaker stream switches the camera's
        // microphone parameter on, then posts each G.711 mu-law frame as one part of the camera's multipart body.
        [Fact]
        public void BewardTalkBackSwitchesTheMicrophoneOnAndPostsEachFrameAsAMultipartPart()
        {
            var requests = new List<string>();
            var web = WebCamera(request => "OK", requests);
            var camera = Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>());
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream2);
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("sound-1"))));
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 2; }, 10000));
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/operator/param?action=update&microphone=on ", requests[0]);
                    Assert.StartsWith("POST /cgi-bin/operator/transmit ", requests[1]);
                    Assert.Contains("Content-Type: multipart/form-data; boundary=--myboundary", requests[1]);
                    Assert.EndsWith("\r\n\r\n--myboundary\r\nContent-Type: audio/wav\r\nsound-1\r\n--myboundary\r\n", requests[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                web.Stop();
            }
        }
        // EverFocus talk-back (AudioTransmitStream, HTTP POST held open on the camera's audio port 7878): the codec the
        // camera's audio settings select (G.711 here) fixes the chunk of 512 bytes; the Basic-authorized POST header
        // goes first, then the queued sound in whole chunks.
        [Fact]
        public void EverFocusTalkBackPostsTheSoundInChunksOfItsCodecAfterTheAuthorizedHeader()
        {
            var requests = new List<string>();
            var web = WebCamera(request => "AudioEncoding=pcm\r\n", requests);
            var audio = new TcpListener(IPAddress.Loopback, 7878); // the port the driver always sends to
            audio.Start();
            var received = new List<byte>();
            var chunkDone = new ManualResetEventSlim();
            var headerDone = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = audio.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string header = ReadRequest(stream);
                        lock (received) received.AddRange(Encoding.ASCII.GetBytes(header));
                        headerDone.Set();
                        for (int i = 0, b; i < 512 && (b = stream.ReadByte()) >= 0; i++)
                            lock (received) received.Add((byte)b);
                        chunkDone.Set();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();

            var camera = Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>());
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream);
            var sound = Enumerable.Range(0, 640).Select(i => (byte)(i % 251)).ToArray();
            try
            {
                // The first frame opens the stream (sound sent before the camera's codec is known is dropped).
                service.SendSound(new RawG711UFrame(new ByteArrayReference(new byte[160])));
                Assert.True(headerDone.Wait(10000));
                for (int i = 0; i < 4; i++)
                    service.SendSound(new RawG711UFrame(new ByteArrayReference(sound.Skip(160 * i).Take(160).ToArray())));
                Assert.True(chunkDone.Wait(10000));
                lock (received)
                {
                    string text = Encoding.ASCII.GetString(received.ToArray());
                    Assert.StartsWith("POST /cgi-bin/audio/transmit.cgi HTTP/1.1\r\n", text);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", text);
                    int body = text.IndexOf("\r\n\r\n") + 4;
                    Assert.Equal(sound.Take(512).ToArray(), received.Skip(body).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /config.cgi?action=list&group=Audio ", requests.Single());
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                audio.Stop();
                web.Stop();
            }
        }
        // BewardPtzController (the PTZ of BewardDevicePlugin's B-series types): a continuous move sets the camera's pan and
        // tilt speeds, then sends the direction's command; stop, and a preset called by its one-based number.
        [Fact]
        public void BewardPtzSetsTheSpeedsBeforeTheDirectionAndCallsPresetsByTheirOneBasedNumber()
        {
            var requests = new List<string>();
            var web = WebCamera(request => "OK", requests);
            try
            {
                var ptz = new BewardPtzController(Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()));
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                ptz.ContiniousMove(40, 0);
                ptz.Stop();
                ptz.SetPresetPosition(2);
                Assert.Equal(20, ptz.GetPresetsNames().Length);
                lock (requests)
                {
                    Assert.Equal(4, requests.Count);
                    Assert.StartsWith("GET /cgi-bin/ptzsetting_cgi?action=set&user=admin&pwd=secret&HSpeed=40&VSpeed=0 ", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/ptz_cgi?action=Right&user=admin&pwd=secret ", requests[1]);
                    Assert.StartsWith("GET /cgi-bin/ptz_cgi?action=Stop&user=admin&pwd=secret ", requests[2]);
                    Assert.StartsWith("GET /cgi-bin/domecontrol_cgi?action=PresetCall&user=admin&pwd=secret&PresetNum=3 ", requests[3]);
                }
            }
            finally
            {
                web.Stop();
            }
        }
        // BoschStreamSource (the RTSP streams of MacroscopPlugin2.2's Bosch type): the main H.264 stream is asked for as
        // /1/h264major on the channel's RTSP port, and its key frame handed on.
        [Fact]
        public void BoschMainH264StreamAsksForTheMajorPathAndHandsOnTheKeyFrame()
        {
            byte[] stapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                var camera = Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>
                    { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } });
                var driver = new BoschStreamSource(camera, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/1/h264major ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }
    }
}
