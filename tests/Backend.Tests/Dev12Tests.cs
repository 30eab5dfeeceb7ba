using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2-4 (issues 29-31), part dev12 (session 10): drivers of 006_MideDor/src on the HTTP stream bases of part
    // dev5gl, against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Dev12Tests
    {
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

            new BasicPlugin().Initialize(new Gardalor.ServerPluginHost(new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "dev12-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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
    }
}
