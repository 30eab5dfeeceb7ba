using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The BVT cameras' vendor protocol (006_MideDor/src), against a stand-in camera on 127.0.0.1: the control link
    // (BvtProtocolClient on the camera's port 6000), the live stream (BvtLiveStream) and the talk-back stream
    // (BvtVideoStream over BvtClient, on AudioStreamBase, the base of the 006 talk-back streams, on 003's
    // SoundQueueStreamBase) as a channel's loudspeaker stream (a CameraService's SendSound). The drivers are made as
    // their plug-ins make them.
    [Collection("LogFacade.LogManager")]
    public class BvtProtocolTests
    {
        internal static string ReadHead(Stream stream)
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

        // BvtLiveStream (over BvtProtocolClient on the control port 6000's stored value): login, talk opened with the
        // user id the camera gave, then the frame behind the fixed 8-byte header.
        [Fact]
        public void BvtLiveStreamLogsInOpensTalkAndSendsTheFrameBehindItsHeader()
        {
            var received = new List<string>();
            byte[] sound = null;
            var done = new ManualResetEventSlim();
            var camera = ActiPluginTests.ServingCamera(stream =>
            {
                lock (received) received.Add(ReadHead(stream));
                stream.Write(Encoding.ASCII.GetBytes("BVT/1.0 200 OK\r\nuserid: 7\r\ncseq: 1\r\n".PadRight(51)), 0, 51);
                lock (received) received.Add(ReadHead(stream));
                stream.Write(new byte[540], 0, 540);
                sound = ActiPluginTests.Read(stream, 8 + 3);
                done.Set();
            });
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var service = ActiPluginTests.Loudspeaker(typeof(BvtLiveStream), "127.0.0.1",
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
                        lock (requests) requests.Add(BewardPluginTests.ReadRequest(stream));
                        var login = Padded("BVT/1.0 200 OK\r\ncseq: 1\r\nuserid: 42\r\n\r\n", 51);
                        stream.Write(login, 0, login.Length);
                        lock (requests) requests.Add(BewardPluginTests.ReadRequest(stream));
                        var talk = Padded("BVT/1.0 200 OK\r\ncseq: 1\r\n\r\n", 540);
                        stream.Write(talk, 0, talk.Length);
                        for (int b; sound.Count < 8 + 160 && (b = stream.ReadByte()) >= 0; )
                            lock (sound) sound.Add((byte)b);
                        soundDone.Set();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();

            var camera = BewardPluginTests.Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>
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

        // BvtProtocolClient (the BVT cameras' control link on their port 6000, used by the BVT live stream and alarm
        // plug-ins): the login's user id goes into the talk request; a reply without a user id refuses the login.
        [Theory]
        [InlineData("BVT/1.0 200 OK\r\nuserid: 42\r\ncseq: 1\r\n", true)]
        [InlineData("BVT/1.0 401 Unauthorized\r\ncseq: 1\r\n\r\n\r\n\r\n", false)]
        public void BvtProtocolClientLogsInAndOpensTalk(string loginReply, bool loggedIn)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new StringBuilder();
            var talked = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 5000;
                        string Request()
                        {
                            var text = new StringBuilder();
                            while (!text.ToString().EndsWith("\r\n\r\n"))
                                text.Append((char)stream.ReadByte());
                            lock (received) received.Append(text);
                            return text.ToString();
                        }
                        Request();
                        var login = Encoding.ASCII.GetBytes(loginReply.PadRight(51, ' '));
                        stream.Write(login, 0, 51);
                        if (Request().StartsWith("OPENTALK"))
                        {
                            stream.Write(new byte[540], 0, 540);
                            talked.Set();
                        }
                    }
                }
                catch (Exception) { } // the client left
            }) { IsBackground = true }.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var client = new BvtProtocolClient(DeviceStreamsTests.CameraWithPorts(listener, new Dictionary<int, ExternalNetworkPortInfo> { { BvtProtocolClient.ControlPortKey, new ExternalNetworkPortInfo(port, true) } }));
                Assert.Equal(loggedIn, client.Connect());
                if (loggedIn)
                {
                    client.OpenTalk();
                    Assert.True(talked.Wait(5000));
                    lock (received) Assert.Contains("OPENTALK BVT/1.0\r\nuserid: 42 cseq: 1\r\n\r\n", received.ToString());
                }
                lock (received) Assert.StartsWith("LOGIN BVT/1.0\r\ncseq: 1\r\nusername: admin\r\npassword: secret\r\n\r\n", received.ToString());
                client.Disconnect();
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
