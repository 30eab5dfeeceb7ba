using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CameraStreaming;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CNB.Basic.Parser;
using Xunit;

namespace Backend.Tests
{
    // The Aviosys plug-in (006 AviosysDevicePlugin) loaded by the server's plug-in host: its models, and channels made
    // through the registry as the server makes them against a stand-in camera on 127.0.0.1: the 9360's VideoDataReader
    // (/vdata.v, the 16-byte packet headers) and the 9100's FrameStreamReader3 (/GetData.cgi, multipart parts) of
    // EnotevoRawCamDevCon.cs. Also the Aviosys drivers of 006_MideDor/src/MideDor's DevCon folder (the MPEG-4, MJPEG
    // and TCP streams) and the IP Power 9212 switch's input stream and client, each against a stand-in camera on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class AviosysPluginTests
    {
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0xFF, 0xD9 };

        // A camera on loopback: notes the request, sends the head and then the body again every 50 ms until the driver
        // hangs up.
        private static TcpListener Camera(string head, byte[] body, List<string> requests)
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
                        var request = new StringBuilder();
                        while (!request.ToString().EndsWith("\r\n\r\n"))
                            request.Append((char)stream.ReadByte());
                        lock (requests) requests.Add(request.ToString());
                        var bytes = Encoding.ASCII.GetBytes(head);
                        stream.Write(bytes, 0, bytes.Length);
                        for (;; Thread.Sleep(50))
                            stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Starts the main stream of a channel of the type as the server does; gives the driver and the first frame that
        // carries bytes.
        private static byte[] FirstFrame(Guid type, VideoStreamFormats format, TcpListener camera, List<string> requests, out CameraStreamBase driver)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "aviosys", DevTypeId = type, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Any(f => f.Frame.UndecodedRefData.Length > 0); }, 10000),
                    string.Join("|", requests.ToArray()));
                NewRawFrameEventArgs frame;
                lock (frames) frame = frames.First(f => f.Frame.UndecodedRefData.Length > 0);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                return data.Buffer.Skip(data.Offset).Take(data.Length).ToArray();
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        [Fact]
        public void ServersPluginHostRegistersTheFiveAviosysModels()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var names = new[] { AviosysDevicePlugin.Model9070Guid, AviosysDevicePlugin.Model9060Guid, AviosysDevicePlugin.Model9100Guid,
                AviosysDevicePlugin.Model9360Guid, AviosysDevicePlugin.Model9212Guid }
                .Select(g => types[new Guid(g)].DevTypeBrandName + " " + types[new Guid(g)].DevTypeModelName);
            Assert.Equal(new[] { "Aviosys 9070", "Aviosys 9060", "Aviosys 9100", "Aviosys 9360", "Aviosys 9212" }, names.ToArray());
        }

        // One 9360 packet: the signature, the payload type (0, video), the payload's length in bytes 5-7, the frame's
        // first packet marked by bit 6 of byte 9.
        private static byte[] Packet(byte[] payload, bool first)
        {
            var header = new byte[16];
            header[2] = 1;
            header[3] = 0xA5;
            header[5] = (byte)(payload.Length >> 8);
            header[6] = (byte)payload.Length;
            header[7] = (byte)(payload.Length >> 16);
            header[9] = (byte)(first ? 0x40 : 0);
            return header.Concat(payload).ToArray();
        }

        // The 9360's stream gathers the payloads of a frame's packets and hands them on as one JPEG when the next frame's
        // first packet comes.
        [Fact]
        public void Aviosys9360ChannelJoinsThePacketsOfVdataIntoAJpeg()
        {
            var requests = new List<string>();
            var body = Packet(Jpeg.Take(6).ToArray(), true).Concat(Packet(Jpeg.Skip(6).ToArray(), false)).ToArray();
            var camera = Camera("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n", body, requests);
            CameraStreamBase driver;
            var jpeg = FirstFrame(new Guid(AviosysDevicePlugin.Model9360Guid), VideoStreamFormats.JPEG, camera, requests, out driver);
            Assert.IsType<VideoDataReader>(driver);
            Assert.Equal(Jpeg, jpeg);
            lock (requests) Assert.StartsWith("GET /vdata.v ", requests[0]);
        }

        // The 9100's stream reads the multipart parts of /GetData.cgi and hands each on as a JPEG.
        [Fact]
        public void Aviosys9100ChannelStreamsThePartsOfGetData()
        {
            var requests = new List<string>();
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + Jpeg.Length + "\r\n\r\n")
                .Concat(Jpeg).Concat(new byte[] { 13, 10 }).ToArray();
            var camera = Camera("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n", part, requests);
            CameraStreamBase driver;
            var jpeg = FirstFrame(new Guid(AviosysDevicePlugin.Model9100Guid), VideoStreamFormats.MJPEG, camera, requests, out driver);
            Assert.IsType<FrameStreamReader3>(driver);
            Assert.Equal(Jpeg, jpeg);
            lock (requests) Assert.StartsWith("GET /GetData.cgi ", requests[0]);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var m = new MemoryStream();
            foreach (byte[] p in parts) m.Write(p, 0, p.Length);
            return m.ToArray();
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
            var listener = TrendNetPluginTests.Camera(requests, Concat(vol, iVop), pVop);
            var stream = new MideDor.DevCon.Aviosys.Basic.Parser.HttpMpeg4SubStream(TrendNetPluginTests.Params(listener),
                new SubStreamParameters(Gardalor.StreamTypes.Main));
            var frames = TrendNetPluginTests.Run(stream, listener, 2);
            lock (requests) Assert.StartsWith("GET /ipcam/mpeg4.cgi ", requests[0]);
            byte[] header = Concat(new byte[] { 0, 0, 1, 0xB0, 3 }, new byte[] { 0, 0, 1, 0xB5, 0x0C, 0x20, 0x20, 0x20, 0x2F }, vol);
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0]);
            Assert.Equal(Concat(header, iVop), TrendNetPluginTests.Bytes(frames[0]));
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4PFrame>(frames[1]);
            Assert.Equal(pVop, TrendNetPluginTests.Bytes(frames[1]));
        }

        // IpPowerAlarmSubStream (the IP Power 9212's inputs): with input processing on it reads the switch's model
        // from /setname.htm and its inputs from /ioreadr.htm with the password cookie, and reports the input that is on.
        [Fact]
        public void IpPowerAlarmStreamReportsTheSwitchsInputThatIsOn()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path == "/setname.htm" ? "<title>IP9212</title>" : path == "/ioreadr.htm"
                ? "<td><input value=\"Off\"></td><td><input value=\"On\"></td>" : "", requests);
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new MideDor.DevCon.Aviosys.Models.AvioSys_9212.IpPowerDeluxe.DigitalInputs.IpPowerAlarmSubStream(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<InputSignalLevelChangedDeviceEvent>();
            driver.EventReceived += (sender, args) =>
            {
                var ev = args.Event as InputSignalLevelChangedDeviceEvent;
                if (ev != null) lock (events) events.Add(ev);
            };
            try
            {
                driver.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", requests.ToArray()));
                lock (events)
                {
                    Assert.Equal(new[] { 1, 2 }, events.Select(e => e.InputNumber).OrderBy(n => n).ToArray());
                    Assert.Equal(1, events.Single(e => e.InputNumber == 2).Level);
                }
                lock (requests) Assert.Contains("Cookie: admin=secret; Taifatech=yes", requests.First(r => r.StartsWith("GET /ioreadr.htm ")));
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                web.Stop();
            }
        }

        // IpPowerModel.cs (the IP Power 9212 switch of AviosysDevicePlugin): the client sends the password in the
        // switch's cookie, not in HTTP authentication, and tells the model from its /setname.htm page.
        [Fact]
        public void IpPowerClientSendsThePasswordCookieAndTellsTheModel()
        {
            var requests = new List<string>();
            var camera = UniviewPluginTests.HttpPage("<html>IP POWER 9212 Deluxe</html>", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Assert.Equal(IpPowerClient.IpPowerDevType.IpPowerV9212, new IpPowerClient(conParams, new CgiWebClient()).GetDeviceType());
                lock (requests)
                {
                    Assert.StartsWith("GET /setname.htm ", requests[0]);
                    Assert.Contains("Cookie: admin=secret; Taifatech=yes", requests[0]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void AviosysHttpMjpegStreamLogsInAndDeliversTheCameraJpegs()
        {
            byte[][] jpegs = { StreamParsersTests.Jpeg(4, 5000), StreamParsersTests.Jpeg(5, 70000) };
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            Thread camera = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient c = listener.AcceptTcpClient())
                        using (NetworkStream s = c.GetStream())
                        {
                            byte[] b = new byte[4096];
                            string request = Encoding.ASCII.GetString(b, 0, s.Read(b, 0, b.Length));
                            lock (requests) requests.Add(request);
                            var reply = new MemoryStream();
                            if (!request.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret"))))
                            {
                                byte[] no = Encoding.ASCII.GetBytes("HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"cam\"\r\nContent-Length: 0\r\n\r\n");
                                s.Write(no, 0, no.Length);
                                continue;
                            }
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=--ipcam\r\n\r\n");
                            reply.Write(head, 0, head.Length);
                            foreach (byte[] f in jpegs)
                            {
                                byte[] part = Encoding.ASCII.GetBytes("--ipcam\r\nContent-Type: image/jpeg\r\nContent-Length: " + f.Length + "\r\n\r\n");
                                reply.Write(part, 0, part.Length);
                                reply.Write(f, 0, f.Length);
                                reply.Write(new byte[] { 13, 10 }, 0, 2);
                            }
                            s.Write(reply.ToArray(), 0, (int)reply.Length);
                            Thread.Sleep(200);
                        }
                    }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();
            try
            {
                var stream = new MideDor.DevCon.Aviosys.Basic.Parser.HttpMjpegSubStream(StreamParsersTests.Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), new SubStreamParameters(Gardalor.StreamTypes.Main));
                List<byte[]> got = StreamParsersTests.Receive(stream, 2);
                Assert.Equal(jpegs[0], got[0]);
                Assert.Equal(jpegs[1], got[1]);
                lock (requests) Assert.StartsWith("GET /ipcam/mjpeg.cgi HTTP/1.1", requests[0]);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void AviosysTcpStreamSendsItsRequestAndCutsTheRawJpegs()
        {
            byte[] a = StreamParsersTests.Jpeg(7, 900), b = StreamParsersTests.Jpeg(8, 40000);
            var raw = new MemoryStream();
            raw.Write(new byte[] { 9, 9 }, 0, 2); // bytes before the first picture are dropped
            raw.Write(a, 0, a.Length);
            raw.Write(b, 0, b.Length);
            raw.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);

            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                StringBuilder request = new StringBuilder();
                StreamParsersTests.Camera(listener, raw.ToArray(), request);
                var stream = new MideDor.DevCon.Aviosys.Basic.Parser.AviosysTcpSubStream(StreamParsersTests.Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port), new SubStreamParameters(Gardalor.StreamTypes.Main));
                List<byte[]> got = StreamParsersTests.Receive(stream, 2);
                Assert.Equal(a, got[0]);
                Assert.Equal(b, got[1]);
                Assert.Equal("GET /cgi-bin/Stream?Video Authorization: Basic YWRtaW46c2VjcmV0?webcamPWD=UserCookie00000\r\n\r\n", request.ToString());
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
