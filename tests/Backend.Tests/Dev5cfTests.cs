using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part dev5cf (issue 29): 006 drivers of files C to F against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Dev5cfTests
    {
        private static ConnectionParameters Camera(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A camera's web server on loopback: records each request line and answers it with the given body, until stopped.
        private static TcpListener HttpCamera(string body, List<string> requests)
        {
            return HttpCamera(index => body, requests);
        }

        // The same, answering the n-th request (from 0) with the body given for it.
        private static TcpListener HttpCamera(Func<int, string> bodies, List<string> requests)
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
                            var request = new byte[4096];
                            int read = stream.Read(request, 0, request.Length);
                            string body;
                            lock (requests)
                            {
                                body = bodies(requests.Count);
                                requests.Add(Encoding.ASCII.GetString(request, 0, read).Split('\r')[0]);
                            }
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The relay controller of the Vivotek-type plug-in (MacroscopPlugin46's DigitalOutputController3): switching an
        // output asks /cgi-bin/admin/digitalio.cgi for that device; re-initialising the outputs switches device 0 off.
        [Fact]
        public void DigitalOutputController3SwitchesTheCamerasOutputAndResetsDeviceZero()
        {
            var requests = new List<string>();
            var camera = HttpCamera("OK", requests);
            try
            {
                var controller = new DigitalOutputController3(Camera(camera));
                controller.SetOutput(2, 1);
                controller.Reinitialization();
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Matches(@"^GET /cgi-bin/admin/digitalio\.cgi\?device=2&Enable=1&rnd=\d{6} HTTP", requests[0]);
                    Assert.Matches(@"^GET /cgi-bin/admin/digitalio\.cgi\?device=0&Enable=0&rnd=\d{6} HTTP", requests[1]);
                }
                Assert.False(controller.GetCapabilities().ImpulseModeSupports);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A DVR's binary video page on loopback: after the request it sends, as an application/octet-stream part of a
        // multipart answer every 50 ms, a 288-byte block, then one record (a 44-byte header whose last four bytes hold
        // the payload's length, highest byte first) and the payload.
        private static TcpListener BinaryVideoCamera(byte[] payload, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=b\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        var header = new byte[44];
                        header[40] = (byte)(payload.Length >> 24); header[41] = (byte)(payload.Length >> 16);
                        header[42] = (byte)(payload.Length >> 8); header[43] = (byte)payload.Length;
                        var body = new byte[288].Concat(header).Concat(payload).ToArray();
                        while (true)
                        {
                            var part = Encoding.ASCII.GetBytes("--b\r\nContent-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\n\r\n")
                                .Concat(body).Concat(new byte[] { 13, 10 }).ToArray();
                            stream.Write(part, 0, part.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // HTTP binary video: AxisPlugin's driver of its DVR types (CgiVideoConnection) asks for net_video.cgi of the
        // channel's bit (channel 1: 1) in high quality for the main stream and hands on the H.264 key frame each record
        // of the octet-stream parts carries.
        [Fact]
        public void CgiVideoConnectionAsksForTheChannelsVideoAndHandsOnTheRecordsKeyFrame()
        {
            var idr = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = BinaryVideoCamera(idr, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dev5cf-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var driver = new CgiVideoConnection(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/net_video.cgi?hq=1&iframe=1&pframe=1&audio=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
        // The D-Link NIPCA outputs (DLinkNipcaIoDevice): output 0 is the camera's out1, switched through /config/io.cgi;
        // the states are read from the same page's outN=on/off lines under the camera's own numbers.
        [Fact]
        public void DLinkNipcaIoDeviceSwitchesOut1AndReadsTheOutputsStates()
        {
            var requests = new List<string>();
            var camera = HttpCamera("out1=on\nout2=off\n", requests);
            try
            {
                var device = new DLinkNipcaIoDevice(Camera(camera));
                device.SetOutput(0, 1);
                var states = device.GetOutputsStates();
                lock (requests)
                {
                    Assert.StartsWith("GET /config/io.cgi?out1=on HTTP", requests[0]);
                    Assert.StartsWith("GET /config/io.cgi HTTP", requests[1]);
                }
                Assert.Equal(new[] { "1:1", "2:0" }, states.Select(p => p.Index + ":" + p.Value).OrderBy(p => p).ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }

        // The serial DVR channel's output controller (DigitalOutputsController.3.cs, made by DeviceChannel): once the
        // outputs are re-initialised it writes the 13-byte switch command with the state in byte 12 to the channel's
        // stream; only output 0 exists.
        [Fact]
        public void DeviceChannelOutputControllerWritesTheSwitchCommandForOutputZeroOnly()
        {
            var stream = new System.IO.MemoryStream();
            Gardalor.IpDevices.IO.IDigitalOutputsController controller = new DigitalOutputsController(() => stream,
                new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret",
                    false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false));
            controller.Reinitialization();
            controller.SetOutput(1, 1);
            controller.SetOutput(0, 5);
            Assert.Equal(new byte[] { 40, 54, 105, 0, 5, 0, 0, 0, 0, 0, 0, 0, 1 }, stream.ToArray());
        }
        // The Videotec-type input stream (MacroscopPlugin36's DigitalInputPoller): started as a channel starts it, it
        // reads /cgi-bin/dido/getdi.cgi once for the inputs' first states, then polls it each second and reports the
        // input whose state changed (di0 is the server's input 1).
        [Fact]
        public void DigitalInputPollerReportsTheInputWhoseStateChanged()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => index == 0 ? "di0=0\r\ndi1=0\r\n" : "di0=1\r\ndi1=0\r\n", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var driver = new DigitalInputPoller(Camera(camera), new SubStreamParameters(StreamTypes.Main));
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                driver.EventReceived += (sender, args) =>
                {
                    var ev = args.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (ev != null) lock (events) events.Add(ev);
                };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000));
                    lock (events)
                    {
                        Assert.Equal(1, events[0].InputNumber);
                        Assert.Equal(1, events[0].Level);
                        Assert.Single(events);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/dido/getdi.cgi HTTP", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
