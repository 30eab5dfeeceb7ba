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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.ConceptSmokeScreen.IO;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 30, 24), part devGO4 (session 16): the Concept Smoke Screen IP Card plug-in (MacroscopPlugin45)
    // loaded by the server's plug-in host, a channel of its type switching the card's outputs, and the VeldeDor camera's
    // sound output connection (OutputSoundClient on AudioOutputConnection) against stand-ins on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class DevGO4Tests
    {
        private const string IpCardType = "548E200C-CC79-4A73-8C20-9B526D8B0E29";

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

        // The IP card's web server on loopback: the login form gives the session cookie, every other post is answered
        // with an empty page; one request a connection, each request kept with its body.
        private static TcpListener IpCard(List<string> requests)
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
                            if (request == null)
                                continue;
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            var cookie = request.StartsWith("POST /cgi-bin/checkLogin.cgi ") ? "Set-Cookie: sessionId=4711; path=/\r\n" : "";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServersPluginHostRegistersTheIpCardType()
        {
            var info = PluginFactory.GetDeviceRegistry().DevTypes[new Guid(IpCardType)];
            Assert.Equal("Concept Smoke Screen IP Card", info.DevTypeBrandName + " " + info.DevTypeModelName);
        }

        // A channel of the IP card's type: its outputs controller starts the card's primary stream, takes the card's
        // outputs from it, logs in to the card and posts the output's state with the session cookie.
        [Fact]
        public void IpCardChannelSwitchesTheCardsOutputThroughItsStream()
        {
            var requests = new List<string>();
            var card = IpCard(requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "card", DevTypeId = new Guid(IpCardType),
                Ip = "127.0.0.1:" + ((IPEndPoint)card.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main)
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            CameraStreamBase stream = null;
            try
            {
                var outputs = ((CameraStreamProvider)cameraService).GetDigitalOutputsController();
                outputs.Reinitialization();
                stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.IsType<IpCardAlarmSubStream>(stream);

                outputs.SetOutput(1, 0);

                lock (requests)
                {
                    Assert.StartsWith("POST /cgi-bin/checkLogin.cgi HTTP/1.1", requests[0]);
                    var post = Assert.Single(requests, r => r.StartsWith("POST /cgi-bin/liveview/changeLiveDO.cgi HTTP/1.1"));
                    Assert.Contains("\r\nCookie: loginUser=admin; sessionId=4711\r\n", post);
                    Assert.EndsWith("\r\n\r\ntype=1", post);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                card.Stop();
            }
        }

        private static ConnectionParameters Camera(TcpListener listener)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
        }

        // The VeldeDor camera's sound input on loopback: each connection's PUT is kept; the first is answered with the
        // given answer, a later one with 200, after which the sound bytes written on that connection are gathered.
        private static TcpListener SoundInput(string firstAnswer, List<string> requests, MemoryStream sound, ManualResetEventSlim soundCame)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (int connection = 0; ; connection++)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            lock (requests) requests.Add(request);
                            var answer = Encoding.ASCII.GetBytes(connection == 0 ? firstAnswer : "HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                            if (connection == 0)
                                continue;
                            var buffer = new byte[256];
                            for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; )
                            {
                                lock (sound) sound.Write(buffer, 0, n);
                                soundCame.Set();
                            }
                        }
                    }
                }
                catch (Exception) { } // the client hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The camera asks for a Digest login: the PUT is sent again on a new connection with the answer to its challenge
        // for the audio data path, and the sound frames then written go to the camera as they are.
        [Fact]
        public void OutputSoundClientAnswersTheDigestChallengeAndSendsTheSound()
        {
            var requests = new List<string>();
            var sound = new MemoryStream();
            var soundCame = new ManualResetEventSlim();
            var camera = SoundInput("HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"4a7b\", qop=\"auth\"\r\nContent-Length: 0\r\n\r\n",
                requests, sound, soundCame);
            OutputSoundClient client = null;
            try
            {
                const string path = "/ISAPI/System/TwoWayAudio/channels/1/audioData";
                Assert.True(OutputSoundClient.TryCreateOutputSoundClient(Camera(camera), path, "VELDEDOR-HTTP/1.0",
                    new StandardTcpClientFactory(), CancellationToken.None, out client));
                var frame = new BytesMemoryManager(1024, 64).CreateReferencedBytes(4);
                Array.Copy(new byte[] { 1, 2, 3, 4 }, 0, frame.Buffer, frame.Offset, 4);
                client.WriteFrame(frame);

                Assert.True(soundCame.Wait(10000));
                Assert.True(SpinWait.SpinUntil(() => { lock (sound) return sound.Length >= 4; }, 10000));
                lock (sound) Assert.Equal(new byte[] { 1, 2, 3, 4 }, sound.ToArray());
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.StartsWith("PUT " + path + " HTTP/1.1\r\n", requests[0]);
                    Assert.DoesNotContain("Authorization:", requests[0]);
                    Assert.StartsWith("PUT " + path + " HTTP/1.1\r\n", requests[1]);
                    Assert.Matches("\r\nAuthorization: Digest username=\"admin\",.*realm=\"cam\".*nonce=\"4a7b\".*uri=\"" + path + "\"", requests[1]);
                }
            }
            finally
            {
                client?.Dispose();
                camera.Stop();
            }
        }

        // A camera that refuses the connection (403, no challenge) gets no sound client.
        [Fact]
        public void OutputSoundClientIsRefusedWhenTheCameraAnswersAnError()
        {
            var requests = new List<string>();
            var camera = SoundInput("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n", requests, new MemoryStream(), new ManualResetEventSlim());
            try
            {
                OutputSoundClient client;
                Assert.False(OutputSoundClient.TryCreateOutputSoundClient(Camera(camera), "/ISAPI/System/TwoWayAudio/channels/1/audioData",
                    "VELDEDOR-HTTP/1.0", new StandardTcpClientFactory(), CancellationToken.None, out client));
                Assert.Null(client);
                lock (requests) Assert.Single(requests);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
