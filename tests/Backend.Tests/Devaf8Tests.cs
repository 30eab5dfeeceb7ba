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
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Devaf8Tests
    {
        // A camera on loopback: it answers the sound-settings query (GET) with its codec and keeps what a POST sends.
        private sealed class SpeakerCamera
        {
            public readonly int Port;
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public string PostHeader;
            public byte[] PostBody;
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public SpeakerCamera(string audioSettings, int bodyLength)
            {
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            new Thread(() => Serve(client, audioSettings, bodyLength)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception)
                    {
                        // the listener was stopped
                    }
                }) { IsBackground = true }.Start();
            }

            private void Serve(TcpClient client, string audioSettings, int bodyLength)
            {
                try
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        stream.ReadTimeout = 10000;
                        var data = new List<byte>();
                        var buffer = new byte[4096];
                        int headerEnd;
                        while ((headerEnd = IndexOfBlankLine(data)) < 0)
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                return;
                            data.AddRange(buffer.Take(n));
                        }
                        string header = Encoding.ASCII.GetString(data.ToArray(), 0, headerEnd);
                        if (header.StartsWith("GET"))
                        {
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " +
                                audioSettings.Length + "\r\nConnection: close\r\n\r\n" + audioSettings);
                            stream.Write(reply, 0, reply.Length);
                            return;
                        }
                        while (data.Count - headerEnd - 4 < bodyLength)
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                return;
                            data.AddRange(buffer.Take(n));
                        }
                        PostHeader = header;
                        PostBody = data.Skip(headerEnd + 4).Take(bodyLength).ToArray();
                        Received.Set();
                    }
                }
                catch (Exception)
                {
                    // the stream was stopped
                }
            }

            private static int IndexOfBlankLine(List<byte> data)
            {
                for (int i = 0; i + 3 < data.Count; i++)
                    if (data[i] == '\r' && data[i + 1] == '\n' && data[i + 2] == '\r' && data[i + 3] == '\n')
                        return i;
                return -1;
            }

            public void Stop()
            {
                _listener.Stop();
            }
        }

        private static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devaf-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        [Fact]
        public void SoundSentToTheCameraIsPostedInChunksUnderTheCodecTheCameraReports()
        {
            // The camera reports G.721 (G.726 32 kbit/s): the uplink announces ADPCM and posts the sound in 200-byte chunks.
            var camera = new SpeakerCamera("Audio.AudioEncoding=g721\r\n", 400);
            var service = new CameraService(Camera(camera.Port), new[] { new SubStreamParameters(StreamTypes.Primary) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioUplinkStream);
            var sound = Enumerable.Range(0, 400).Select(i => (byte)i).ToArray();
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(sound)));
                Assert.True(camera.Received.Wait(20000));
                Assert.StartsWith("POST /audio/toserver.cgi HTTP/1.1", camera.PostHeader);
                Assert.Contains("Content-Type: audio/32KADPCM", camera.PostHeader);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), camera.PostHeader);
                Assert.Equal(sound, camera.PostBody);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
        }
    }
}
