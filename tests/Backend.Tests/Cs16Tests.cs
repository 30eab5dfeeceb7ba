using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part cs16 (session 12): the files of 006_MideDor/src/CameraStreaming and its small
    // sibling folders, each against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Cs16Tests
    {
        private static ConnectionParameters Params(TcpListener listener)
        {
            new BasicPlugin().Initialize(new Gardalor.ServerPluginHost(new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "cs16-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // PlugIn/AudioUploadProvider: two-way audio as one long PUT to /PSIA/Custom/EverFocus/uploadAudio with Basic
        // credentials; the sound the channel sends follows in the body in pieces of 240 bytes.
        [Fact]
        public void EverFocusAudioUploadPutsTheChannelsSoundToTheCamera()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string head = null;
            var body = new List<byte>();
            var done = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var s = c.GetStream())
                    {
                        c.ReceiveTimeout = 10000;
                        var h = new List<byte>();
                        while (!Encoding.ASCII.GetString(h.ToArray()).EndsWith("\r\n\r\n") && !Encoding.ASCII.GetString(h.ToArray()).EndsWith("\n\n"))
                        {
                            int b = s.ReadByte();
                            if (b < 0) break;
                            h.Add((byte)b);
                        }
                        head = Encoding.ASCII.GetString(h.ToArray());
                        while (body.Count < 240)
                        {
                            int b = s.ReadByte();
                            if (b < 0) break;
                            body.Add((byte)b);
                        }
                        done.Set();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var stream = new PlugIn.AudioUploadProvider(Params(listener), new SubStreamParameters(Gardalor.StreamTypes.Main));
            byte[] sound = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            using (var memory = new Gardalor.BytesMemoryManager(1 << 20, 4096))
            {
                stream.StartSessionInternal();
                try
                {
                    stream.SendSound(new Gardalor.Frames.Sound.RawAACFrame(memory.CreateReferencedBytesFrom(sound, 0, 300), Gardalor.Frames.Sound.AACProfile.LC, 8000, 16, 1, 0));
                    Assert.True(done.Wait(10000));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                    listener.Stop();
                }
            }
            Assert.StartsWith("PUT /PSIA/Custom/EverFocus/uploadAudio HTTP/1.1", head);
            Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), head);
            Assert.Contains("Content-Length: 15436800", head);
            Assert.Equal(sound.Take(240).ToArray(), body.ToArray());
        }
            // A camera's web server on loopback: records each request line and answers every request with the given body.
        private static TcpListener HttpCamera(string body, List<string> requests)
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
                            client.ReceiveTimeout = 10000;
                            var request = new byte[4096];
                            int read = stream.Read(request, 0, request.Length);
                            lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read).Split('\r')[0]);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Gardalor/IpDevices/IO/VivotekDigitalIoController (VerintDevicePlugin's IoController): an output is switched
        // through /cgi-bin/dido/setdo.cgi?doN=V and the states are read from getdo.cgi's doN=V lines.
        [Fact]
        public void VivotekDigitalIoControllerSwitchesAnOutputAndReadsTheOutputsStates()
        {
            var requests = new List<string>();
            var camera = HttpCamera("do0=0\r\ndo1=1\r\n", requests);
            try
            {
                var device = new Gardalor.IpDevices.IO.VivotekDigitalIoController(Params(camera));
                device.SetOutput(1, 1);
                var states = device.GetOutputsStates();
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/dido/setdo.cgi?do1=1 HTTP", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/dido/getdo.cgi HTTP", requests[requests.Count - 1]);
                }
                Assert.Equal(new[] { "0:0", "1:1" }, states.Select(p => p.Index + ":" + p.Value).ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }
            // CameraStreaming/GpioRelayOutput (on 003's DigitalOutputsControllerBase): only output 0 exists, sent as the
        // device's Out1 through /SetGPIO.cgi; re-initialising the outputs drives Out1 low.
        [Fact]
        public void GpioRelayOutputSwitchesOnlyOutputZeroAsOut1()
        {
            var requests = new List<string>();
            var camera = HttpCamera("OK", requests);
            try
            {
                var output = new CameraStreaming.GpioRelayOutput(Params(camera));
                output.SetOutput(0, 1);
                output.SetOutput(1, 1);
                output.Reinitialization();
                lock (requests)
                {
                    Assert.Equal(2, requests.Count(r => r.StartsWith("GET /SetGPIO.cgi")));
                    Assert.StartsWith("GET /SetGPIO.cgi?Out1STA=1 HTTP", requests.First(r => r.StartsWith("GET /SetGPIO.cgi")));
                    Assert.StartsWith("GET /SetGPIO.cgi?Out1STA=0 HTTP", requests.Last(r => r.StartsWith("GET /SetGPIO.cgi")));
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
