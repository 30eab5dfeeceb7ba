using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part cam11 (session 11): the DevCon/<vendor> drivers of 006_MideDor/src/MideDor, each against a
    // stand-in camera on 127.0.0.1 that answers one GET with a multipart reply of the given parts.
    [Collection("LogFacade.LogManager")]
    public class Cam11Tests
    {
        internal static TcpListener Camera(List<string> requests, params byte[][] parts)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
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
                        foreach (byte[] p in parts)
                        {
                            h = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + p.Length + "\r\n\r\n");
                            reply.Write(h, 0, h.Length);
                            reply.Write(p, 0, p.Length);
                            reply.Write(new byte[] { 13, 10 }, 0, 2);
                        }
                        s.Write(reply.ToArray(), 0, (int)reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ConnectionParameters Params(TcpListener listener)
        {
            new BasicPlugin().Initialize(new Gardalor.ServerPluginHost(new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "cam11-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        private static List<RawFrame> Run(CameraStreamBase stream, TcpListener listener, int count)
        {
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= count; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
            return frames;
        }

        private static byte[] Bytes(RawFrame f)
        {
            byte[] b = new byte[f.UndecodedRefData.Length];
            Buffer.BlockCopy(f.UndecodedRefData.Buffer, f.UndecodedRefData.Offset, b, 0, b.Length);
            return b;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var m = new MemoryStream();
            foreach (byte[] p in parts) m.Write(p, 0, p.Length);
            return m.ToArray();
        }

        // Trendnet MjpegCameraStream: the channel's extra stream asks for the camera's second profile.
        [Fact]
        public void TrendnetMjpegStreamAsksForProfileTwoOnTheExtraStreamAndDeliversTheJpegs()
        {
            byte[] jpeg = new byte[4000];
            jpeg[0] = 0xFF; jpeg[1] = 0xD8; jpeg[3998] = 0xFF; jpeg[3999] = 0xD9;
            var requests = new List<string>();
            var listener = Camera(requests, jpeg);
            var stream = new MideDor.DevCon.Trendnet.Basic.PhysicalDevices.MjpegCameraStream(Params(listener),
                new SubStreamParameters(Gardalor.StreamTypes.Extra));
            var frames = Run(stream, listener, 1);
            lock (requests) Assert.StartsWith("GET /video/mjpg.cgi?profileid=2 ", requests[0]);
            Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0]);
            Assert.Equal(jpeg, Bytes(frames[0]));
        }

        // Aviosys HttpMpeg4SubStream: /ipcam/mpeg4.cgi's parts cut at the MPEG-4 start codes; the camera sends only the
        // video object layer, so the key frame carries the sink's fixed sequence and visual object headers before it.
        [Fact]
        public void AviosysMpeg4StreamBuildsKeyFrameWithTheFixedHeadersAndThenPFrames()
        {
            byte[] vol = { 0, 0, 1, 0x20, 8, 8, 8 };
            byte[] iVop = { 0, 0, 1, 0xB6, 0x10, 1, 2, 3 };
            byte[] pVop = { 0, 0, 1, 0xB6, 0x50, 4, 5 };
            var requests = new List<string>();
            var listener = Camera(requests, Concat(vol, iVop), pVop);
            var stream = new MideDor.DevCon.Aviosys.Basic.Parser.HttpMpeg4SubStream(Params(listener),
                new SubStreamParameters(Gardalor.StreamTypes.Main));
            var frames = Run(stream, listener, 2);
            lock (requests) Assert.StartsWith("GET /ipcam/mpeg4.cgi ", requests[0]);
            byte[] header = Concat(new byte[] { 0, 0, 1, 0xB0, 3 }, new byte[] { 0, 0, 1, 0xB5, 0x0C, 0x20, 0x20, 0x20, 0x2F }, vol);
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0]);
            Assert.Equal(Concat(header, iVop), Bytes(frames[0]));
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4PFrame>(frames[1]);
            Assert.Equal(pVop, Bytes(frames[1]));
        }
            // Trendnet MotionEventStream (on TcpStreamBase): GET /cgi/web_event.cgi over a plain socket with the
        // credentials sent up front; the camera's "motion_detected_1" lines become motion over the whole frame and its end.
        [Fact]
        public void TrendnetMotionEventStreamTurnsTheCamerasEventLinesIntoMotionEvents()
        {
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
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\nmotion_detected_1=on\r\n\r\nmotion_detected_1=off\r\n\r\n");
                        s.Write(reply, 0, reply.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var stream = new MideDor.DevCon.Trendnet.Basic.PhysicalDevices.MotionEventStream(Params(listener),
                new SubStreamParameters(Gardalor.StreamTypes.Main));
            var events = new List<object>();
            stream.EventReceived += (sender, e) =>
            {
                if (e.Event is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e.Event is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent)
                    lock (events) events.Add(e.Event);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                listener.Stop();
            }
            lock (requests)
            {
                Assert.StartsWith("GET /cgi/web_event.cgi HTTP/1.1\r\n", requests[0]);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", requests[0]);
            }
            lock (events)
            {
                Assert.IsType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>(events[0]);
                Assert.IsType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>(events[1]);
            }
        }
            // Torvizo V-Series finder (on 003's UdpDeviceFinderBase): broadcasts the vendor's query to UDP 10000 from port
        // 9999 (the finder's own ports); a camera answering with its web and video ports is found with both.
        [Fact]
        public void TorvizoFinderFindsACameraAnsweringTheBroadcastQueryWithItsPorts()
        {
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.Client.Bind(new IPEndPoint(IPAddress.Any, 10000));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var probe = Encoding.ASCII.GetString(camera.Receive(ref from));
                            lock (probes) probes.Add(probe);
                            byte[] answer = Encoding.UTF8.GetBytes("DEVICERESULT^V2000^00:11:22:33:44:55^8080^7000");
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, from.Port));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var finder = new MideDor.DevCon.Torvizo.Models.V_Series.TorvizoDeviceFinder();
                var found = new List<Gardalor.IpDevices.Discovery.DeviceInformation>();
                finder.DeviceFound += (sender, e) => { lock (found) found.Add(e.DeviceInformation); };
                finder.StartSearch();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (found) return found.Count > 0; }, 10000));
                }
                finally
                {
                    finder.StopSearch();
                }
                lock (probes) Assert.Equal("DEVICEQUERY^100", probes[0]);
                var device = found[0];
                Assert.Equal("Torvizo", device.BrandName);
                Assert.Equal("127.0.0.1", device.IpAddress);
                Assert.Equal(8080, device.Ports["WebPort"].Value);
                Assert.Equal(7000, device.Ports[""].Value);
                Assert.Equal(5566, device.Ports[""].DefaultValue);
            }
        }
    }
}
