using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    // Devices 2-4 (issues 29-31), part devrest13 (session 11): drivers of 006_MideDor/src (B, D-L, N-O, T-Z),
    // against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Devrest13Tests
    {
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
