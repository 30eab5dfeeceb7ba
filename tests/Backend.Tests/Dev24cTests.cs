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
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24c (session 16): FrameProviderBase2, the base most out 006 streams name, joined to 003's
    // LegacyFrameProvider; AudioReceiver, a sound stream over its HTTP form (AudioFrameReceiverBase), against a stand-in
    // camera on 127.0.0.1 that serves /audiocontrol.cgi and /audio.cgi.
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24cTests
    {
        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log.
        private static CameraStreamBase CreateStream(string typeName, string address)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24c-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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
