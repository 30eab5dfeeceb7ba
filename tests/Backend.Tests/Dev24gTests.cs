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
    // Devices (issue 24), part dev24g (session 17): AudioStreamBase, the base of the 006 talk-back streams, joined to 003's
    // SoundQueueStreamBase; the streams that came in, each as a channel's loudspeaker stream (a CameraService's SendSound)
    // against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24gTests
    {
        private static CameraService Loudspeaker(Type streamType, string address, Dictionary<int, ExternalNetworkPortInfo> ports = null)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24g-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var camera = new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false, "admin", "secret",
                false, false, false, false, ports ?? new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = streamType;
            return service;
        }

        private static string ReadHead(Stream stream)
        {
            var bytes = new List<byte>();
            while (!Encoding.ASCII.GetString(bytes.ToArray()).EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(bytes, read, count - read)) <= 0)
                    throw new EndOfStreamException();
            return bytes;
        }

        // The camera: each connection on its own thread, handed to serve.
        private static TcpListener Camera(Action<Stream> serve)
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
                                    serve(stream);
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Address(TcpListener camera) => "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;

        // AudioPushStream: one POST with Basic credentials, sent ahead of the first frame only; each frame behind its
        // multipart header.
        [Fact]
        public void AudioPushStreamPostsOnceThenSendsEachFrameBehindItsPartHeader()
        {
            var part = "----------AoutBoundary\r\nContent-Type: audio/pcm\r\nContent-Length: 1024\r\n";
            var head = "POST /cgi-bin/cmd/encoder?SEND_AUDIO HTTP/1.1\r\nContent-Type: multipart/x-mixed-replace;boundary=----------AoutBoundary\r\n" +
                "Connection: Keep-Alive\r\nCache-Control: no-cache\r\nAuthorization: Basic YWRtaW46c2VjcmV0\r\n\r\n";
            var received = new List<string>();
            var done = new ManualResetEventSlim();
            var camera = Camera(stream =>
            {
                lock (received) received.Add(Encoding.ASCII.GetString(Read(stream, head.Length + part.Length + 3)));
                lock (received) received.Add(Encoding.ASCII.GetString(Read(stream, part.Length + 2)));
                done.Set();
            });
            var service = Loudspeaker(typeof(AudioPushStream), Address(camera));
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("abc"))));
                service.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("de"))));
                Assert.True(done.Wait(10000));
                lock (received)
                    Assert.Equal(new[] { head + part + "abc", part + "de" }, received);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
        }

        // BvtLiveStream (over BvtProtocolClient on the control port 6000's stored value): login, talk opened with the
        // user id the camera gave, then the frame behind the fixed 8-byte header.
        [Fact]
        public void BvtLiveStreamLogsInOpensTalkAndSendsTheFrameBehindItsHeader()
        {
            var received = new List<string>();
            byte[] sound = null;
            var done = new ManualResetEventSlim();
            var camera = Camera(stream =>
            {
                lock (received) received.Add(ReadHead(stream));
                stream.Write(Encoding.ASCII.GetBytes("BVT/1.0 200 OK\r\nuserid: 7\r\ncseq: 1\r\n".PadRight(51)), 0, 51);
                lock (received) received.Add(ReadHead(stream));
                stream.Write(new byte[540], 0, 540);
                sound = Read(stream, 8 + 3);
                done.Set();
            });
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var service = Loudspeaker(typeof(BvtLiveStream), "127.0.0.1",
                new Dictionary<int, ExternalNetworkPortInfo> { { BvtProtocolClient.ControlPortKey, new ExternalNetworkPortInfo(port, true) } });
            try
            {
                service.SendSound(new RawG711AFrame(new ByteArrayReference(new byte[] { 1, 2, 3 })));
                Assert.True(done.Wait(10000));
                lock (received)
                    Assert.Equal(new[] { "LOGIN BVT/1.0\r\ncseq: 1\r\nusername: admin\r\npassword: secret\r\n\r\n", "OPENTALK BVT/1.0\r\nuserid: 7 cseq: 1\r\n\r\n" }, received);
                Assert.Equal(new byte[] { 0xF0, 0xDE, 0xBC, 0xFA, 0x01, 0x00, 0x00, 0x04, 1, 2, 3 }, sound);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
        }

        // VeldedorAudioSubStream: the ISAPI two-way channel is opened before the sound is PUT to its audioData, and
        // closed at the stop.
        [Fact]
        public void VeldedorAudioSubStreamOpensTheTwoWayChannelBeforeItsAudioDataAndClosesItAtTheStop()
        {
            const string channels = "/ISAPI/System/TwoWayAudio/channels";
            var requests = new List<string>();
            bool enabled = false;
            byte[] sound = null;
            var soundCame = new ManualResetEventSlim();
            var closed = new ManualResetEventSlim();
            var camera = Camera(stream =>
            {
                string request = ReadHead(stream);
                string line = request.Substring(0, request.IndexOf(" HTTP/"));
                lock (requests) requests.Add(line);
                string body = "";
                if (line == "GET " + channels)
                    body = "<TwoWayAudioChannelList><TwoWayAudioChannel><id>3</id></TwoWayAudioChannel></TwoWayAudioChannelList>";
                else if (line == "GET " + channels + "/3")
                    lock (requests) body = "<TwoWayAudioChannel><id>3</id><enabled>" + (enabled ? "true" : "false") + "</enabled></TwoWayAudioChannel>";
                else if (line.StartsWith("PUT " + channels + "/3/") && !line.EndsWith("/audioData"))
                    lock (requests) enabled = line.EndsWith("/open");
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                stream.Write(answer, 0, answer.Length);
                if (line == "PUT " + channels + "/3/audioData")
                {
                    sound = Read(stream, 3);
                    soundCame.Set();
                }
                if (line == "PUT " + channels + "/3/close")
                    closed.Set();
            });
            var service = Loudspeaker(typeof(VeldedorAudioSubStream), Address(camera));
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(new byte[] { 4, 5, 6 })));
                Assert.True(soundCame.Wait(10000));
                Assert.Equal(new byte[] { 4, 5, 6 }, sound);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
            Assert.True(closed.Wait(10000));
            lock (requests)
            {
                Assert.Equal(new[] { "GET " + channels, "GET " + channels + "/3", "PUT " + channels + "/3/open", "PUT " + channels + "/3/audioData" },
                    requests.Take(4));
                Assert.Contains("PUT " + channels + "/3/close", requests.Skip(4));
            }
        }

        // AxisAudioTransmitter: the POST to transmit.cgi goes out unauthenticated; a 401 read back before a frame is sent
        // makes it connect again with the Digest answer to the camera's challenge, and the sound follows that request.
        [Fact]
        public void AxisAudioTransmitterAnswersTheDigestChallengeOnANewConnectionAndSendsTheSoundThere()
        {
            var requests = new List<string>();
            byte[] sound = null;
            var soundCame = new ManualResetEventSlim();
            var camera = Camera(stream =>
            {
                string request = ReadHead(stream);
                lock (requests) requests.Add(request);
                if (!request.Contains("Authorization:"))
                {
                    var challenge = Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"axis\", nonce=\"n0nce\", qop=\"auth\"\r\n\r\n");
                    stream.Write(challenge, 0, challenge.Length);
                    while (stream.ReadByte() >= 0) { } // the frames sent before the challenge was read
                    return;
                }
                sound = Read(stream, 3);
                soundCame.Set();
            });
            var service = Loudspeaker(typeof(AxisAudioTransmitter), Address(camera));
            try
            {
                // Frames go out until one follows the authorized request (those before the 401 was read are lost).
                for (int i = 0; i < 100 && !soundCame.Wait(100); i++)
                    service.SendSound(new RawG711UFrame(new ByteArrayReference(new byte[] { 9, 8, 7 })));
                Assert.True(soundCame.IsSet);
                Assert.Equal(new byte[] { 9, 8, 7 }, sound);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.StartsWith("POST /axis-cgi/audio/transmit.cgi HTTP/1.0\r\n", requests[0]);
                    Assert.DoesNotContain("Authorization:", requests[0]);
                    Assert.StartsWith("POST /axis-cgi/audio/transmit.cgi HTTP/1.0\r\n", requests[1]);
                    Assert.Matches("\r\nAuthorization: Digest username=\"admin\",.*realm=\"axis\".*nonce=\"n0nce\".*uri=\"/axis-cgi/audio/transmit.cgi\"", requests[1]);
                    Assert.Contains("Content-Type: audio/basic\r\n", requests[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
        }
    }
}
