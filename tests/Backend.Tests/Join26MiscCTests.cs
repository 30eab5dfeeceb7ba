using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part misc26c, session 26): out first-commit classes of the names built plug-ins' drivers alias, joined.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Join26MiscCTests
    {
        // ImageCameraStream on its own base MarkerBoundedStream: it asks /image on the channel's address and cuts the
        // reply's body into JPEG frames between the SOI (FF D8) and EOI (FF D9) markers, with no multipart parts.
        [Fact]
        public void ImageCameraStreamCutsTheRawJpegReplyAtItsMarkers()
        {
            PluginFactory.GetDeviceRegistry();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46, 0x49, 0x46, 0, 1, 0xFF, 0xD9 };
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
                        byte[] h = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: image/jpeg\r\n\r\n");
                        s.Write(h, 0, h.Length);
                        for (int i = 0; i < 3; i++)
                            s.Write(jpeg, 0, jpeg.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1,
                Guid.Empty, false, false, false, false, "admin", "secret", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            IpDevicesCommon.SystemStarted = true;
            var stream = new ImageCameraStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var frames = new List<Gardalor.Frames.RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0]);
                    var data = frames[0].UndecodedRefData;
                    Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /image", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
        }
    }
}
