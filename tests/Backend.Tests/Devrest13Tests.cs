using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2-4 (issues 29-31), part devrest13 (session 11): drivers of 006_MideDor/src (B, D-L, N-O, T-Z),
    // against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Devrest13Tests
    {
        // A stand-in HTTP camera: answers each request with the body its path maps to, records "METHOD path body".
        private static TcpListener StartCamera(Func<string, string> answer, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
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
                            string h = Encoding.ASCII.GetString(head.ToArray());
                            int length = 0;
                            foreach (string line in h.Split('\n'))
                                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                    length = int.Parse(line.Substring(15).Trim());
                            byte[] body = new byte[length];
                            for (int read = 0; read < length; )
                                read += s.Read(body, read, length - read);
                            string[] first = h.Split(' ');
                            lock (requests) requests.Add(first[0] + " " + first[1] + " " + Encoding.UTF8.GetString(body));
                            byte[] reply = Encoding.UTF8.GetBytes(answer(first[1]));
                            byte[] rh = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/xml\r\nContent-Length: " + reply.Length + "\r\n\r\n");
                            s.Write(rh, 0, rh.Length);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // IsapiCameraService (IoPortControl under /ISAPI): reads the camera's output ids, switches the second output
        // by its id, and reads the outputs' states (inputs skipped, "inactive" = 0).
        [Fact]
        public void IsapiCameraServiceSwitchesOutputsByTheCamerasIdsAndReadsTheirStates()
        {
            const string ns = "xmlns=\"urn:psialliance-org\"";
            var requests = new List<string>();
            var listener = StartCamera(path =>
                path == "/ISAPI/System/IO/outputs"
                    ? "<IOOutputPortList " + ns + "><IOOutputPort><id>7</id></IOOutputPort><IOOutputPort><id>9</id></IOOutputPort></IOOutputPortList>"
                    : path == "/ISAPI/System/IO/status"
                        ? "<IOPortStatusList " + ns + "><IOPortStatus><ioPortID>1</ioPortID><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus>"
                          + "<IOPortStatus><ioPortID>7</ioPortID><ioPortType>output</ioPortType><ioState>inactive</ioState></IOPortStatus>"
                          + "<IOPortStatus><ioPortID>9</ioPortID><ioPortType>output</ioPortType><ioState>active</ioState></IOPortStatus></IOPortStatusList>"
                        : "<ResponseStatus " + ns + "><statusCode>1</statusCode></ResponseStatus>", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var controller = (IDigitalOutputsController)Activator.CreateInstance(
                    typeof(CgiWebClient).Assembly.GetType("IsapiCameraService", true), conParams);
                controller.Reinitialization();
                controller.SetOutput(1, 1);
                List<DigitalPort> ports = controller.GetOutputsStates();

                lock (requests)
                {
                    Assert.Equal(3, requests.Count);
                    Assert.StartsWith("PUT /ISAPI/System/IO/outputs/9/trigger ", requests[1]);
                    Assert.Contains("<outputState>high</outputState>", requests[1]);
                }
                Assert.Equal(2, ports.Count);
                Assert.Equal(0, ports[0].Value);
                Assert.Equal(1, ports[1].Value);
                Assert.Equal(1, ports[1].Index);
            }
            finally
            {
                listener.Stop();
            }
        }

        // One VDG packet: the 20-byte header (sync "3297", channel id in byte 5, the payload length in bits 1-23 of
        // bytes 12-15), then the payload.
        private static byte[] VdgPacket(byte channel, byte[] payload)
        {
            byte[] p = new byte[20 + payload.Length];
            p[0] = 51; p[1] = 50; p[2] = 57; p[3] = 55;
            p[5] = channel;
            int l = payload.Length;
            p[12] = (byte)((l & 127) << 1); p[13] = (byte)(l >> 7); p[14] = (byte)(l >> 15);
            Buffer.BlockCopy(payload, 0, p, 20, l);
            return p;
        }

        // VdgClient (FrameStreamReader2 on BufferedFrameReader): opens the camera's HTTP stream with Basic login and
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
