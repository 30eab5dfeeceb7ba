using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The D-Link plug-in (006 MacroscopPlugin36.cs) loaded by the server's plug-in host, and the drivers of D-Link and
    // related cameras against stand-in cameras on 127.0.0.1: the DCS-900 MJPEG driver (VideoCgiStream.cs); the
    // HTTP/MJPEG stream providers on the built HTTP classes (MjpegFrameReceiver: HttpStreamClient read by
    // HttpMultipartParser; CgiJpegStreamProvider: HttpStreamSourceBase cut between the JPEG markers); the D-Link HTTP
    // streams (DLinkFrameProvider on DLinkStreamBase: the camera's profile list from /config/stream_info.cgi read by
    // CameraConfigClient, the profile of the stream's format opened with HttpStreamClient and cut by
    // HttpMultipartParser); SequenceCheckedStream (the D-Link H.264/MPEG-4 stream the plug-in registers: its packets
    // with a 40-byte sequence-numbered header, read by 003's SingleParser over the HTTP stream); the DCS types' H.264,
    // sound and PTZ drivers (MideDorRTF.cs, MacroscopStreamClient.cs); the NIPCA PTZ, outputs, inputs and sound; the
    // first device type's relay and input monitor (Http.cs); and the D-Link PTZ drivers of 006_MideDor/src/MideDor
    // (CgiPtzDriver, LegacyPtzDriver: the PTZ that MacroscopPlugin36 gives its DCS-3420/66xx cameras) on 003's
    // PtzControllerBase. Its stand-in cameras and helpers serve other plug-ins' tests too.
    [Collection("LogFacade.LogManager")]
    public class DLinkPluginTests
    {
        private const string Dcs900Type = "49D4387D-A7BC-4BB2-B727-FBA04D4A5869";

        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 7, 1, 0xFF, 0xD9 };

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
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // A camera's HTTP server on loopback: notes each request and answers with an endless multipart JPEG stream.
        private static TcpListener MjpegCamera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            lock (requests) requests.Add(ReadRequest(stream));
                            try
                            {
                                var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=push\r\n\r\n");
                                stream.Write(head, 0, head.Length);
                                var part = Encoding.ASCII.GetBytes("--push\r\nContent-Type: image/jpeg\r\n\r\n").Concat(Jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                                for (;; Thread.Sleep(50))
                                    stream.Write(part, 0, part.Length);
                            }
                            catch (IOException) { } // the driver hung up
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A camera's CGI server on loopback: notes "path" of each request, one a connection, and answers with the text
        // the responder gives for it.
        private static TcpListener CgiCamera(List<string> requests, Func<string, string> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string path = ReadRequest(stream).Split(' ')[1];
                            lock (requests) requests.Add(path);
                            string text = answer(path);
                            var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The NIPCA PTZ driver (DLinkPtzDevice.cs): a camera answering /cgi/ptdc.cgi?command=get_pos is the newer model,
        // moved by steps and sent home through ptdc.cgi; its zoom is taken from ptz_info.cgi's zmin/zmax.
        [Fact]
        public void NipcaPtzOfTheNewerModelStepsAndGoesHomeThroughPtdc()
        {
            var requests = new List<string>();
            var camera = CgiCamera(requests, path => path.Contains("ptz_info") ? "zmin=0\nzmax=10" : path.Contains("get_pos") ? "posX=0" : "");
            try
            {
                var ptz = new DLinkPtzDevice("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "admin", "secret");
                ptz.Reinitialization();
                var caps = ptz.GetCapabilities();
                Assert.True(caps.ZoomSupports);
                Assert.Equal(Gardalor.IpDevices.PTZ.PanTiltDirection.None, caps.SupportedContiniousMoveDirections);
                Assert.True((caps.SupportedStepMoveDirections & Gardalor.IpDevices.PTZ.PanTiltDirection.UpRight) != 0);
                ptz.StepMove(3, -40);
                ptz.MoveToHome();
                lock (requests)
                {
                    Assert.Equal("/cgi/ptdc.cgi?command=set_relative_pos&posX=15&posY=-15", requests[requests.Count - 2]);
                    Assert.Equal("/cgi/ptdc.cgi?command=go_home", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The older model (no answer to get_pos) moves continuously through ptz_direction.cgi, and its Stop halts the
        // last continuous action: direction=stop after a move.
        [Fact]
        public void NipcaPtzOfTheOlderModelMovesContinuouslyAndStops()
        {
            var requests = new List<string>();
            var camera = CgiCamera(requests, path => "");
            try
            {
                var ptz = new DLinkPtzDevice("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "admin", "secret");
                ptz.Reinitialization();
                Assert.False(ptz.GetCapabilities().ZoomSupports);
                ptz.ContiniousMove(-5, 5);
                ptz.Stop();
                lock (requests)
                {
                    Assert.Equal("/config/ptz_direction.cgi?direction=upleft&speed=5", requests[requests.Count - 2]);
                    Assert.Equal("/config/ptz_direction.cgi?direction=stop", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void ServersPluginHostRegistersTheDLinkTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("D-Link DCS-900", types[new Guid(Dcs900Type)].DevTypeBrandName + " " + types[new Guid(Dcs900Type)].DevTypeModelName);
            Assert.Equal("DVS-310-1", types[new Guid("3C9E2FB9-FF0E-4A50-B539-E92F8A84D569")].DevTypeModelName);
        }

        // HTTP/MJPEG: a DCS-900 channel reads the camera's picture stream at /VIDEO.CGI (port of the address) and cuts
        // each picture out of it for the main stream.
        [Fact]
        public void Dcs900ChannelStreamsTheCamerasVideoCgi()
        {
            var requests = new List<string>();
            var camera = MjpegCamera(requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(Dcs900Type),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            CameraStreamBase driver = null;
            try
            {
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                Assert.Equal("VideoCgiStream", driver.GetType().Name); // internal to the library
                lock (frames)
                {
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(Jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /VIDEO.CGI ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // A multi-channel server is asked /cgi-bin/video.jpg for the channel's number; its JPEG stream is cut into frames.
        [Fact]
        public void CgiJpegStreamProviderAsksAMultiChannelServerForTheChannelsPicture()
        {
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "image/jpeg", HttpStreamProviderTests.Picture, new[] { "GET /cgi-bin/video.jpg?cam=3 HTTP/1.1" });
            try
            {
                var frames = HttpStreamProviderTests.Play("CgiJpegStreamProvider", camera, true, 3);
                lock (frames) HttpStreamProviderTests.AssertPicture(frames[1]);
                lock (requests) Assert.Equal("GET /cgi-bin/video.jpg?cam=3 HTTP/1.1", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        // The camera: the `config` page answers `text` once; the `video` request line gets JPEG parts until the client
        // hangs up; anything else gets 404.
        private static TcpListener Camera(List<string> requests, string config, string text, string video)
        {
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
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
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = stream.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    byte[] answer;
                                    if (line == "GET " + config + " HTTP/1.1")
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
                                    else if (line == video)
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                                    else
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                                    stream.Write(answer, 0, answer.Length);
                                    while (line == video)
                                    {
                                        stream.Write(part, 0, part.Length);
                                        Thread.Sleep(20);
                                    }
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

        // As the camera server starts a channel of `typeName` (the plug-in host gives the drivers their memory manager and
        // log): its first pictures, and the camera's first two requests.
        private static string[] Play(string typeName, StreamTypes streamType, string config, string text, string video)
        {
            var requests = new List<string>();
            var camera = Camera(requests, config, text, video);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dlink-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams,
                    new SubStreamParameters(streamType) { StreamFormat = VideoStreamFormats.MJPEG });
                var frames = new List<RawMJPEGFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add((RawMJPEGFrame)args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var data = frames[1].UndecodedRefData;
                    Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) return requests.Take(2).ToArray();
            }
            finally
            {
                camera.Stop();
            }
        }

        // An MJPEG alternative stream of a D-Link camera: the second profile, named MJPEG, is taken from the camera's list
        // (its relative path given a leading slash) and its multipart stream comes out picture by picture.
        [Fact]
        public void DLinkFrameProviderOpensTheProfileOfItsFormatAndDeliversItsPictures()
        {
            Assert.Equal(new[] { "GET /config/stream_info.cgi HTTP/1.1", "GET /video1.mjpg HTTP/1.1" },
                Play("DLinkFrameProvider", StreamTypes.Alternative, "/config/stream_info.cgi",
                    "vprofilenum=2\nvprofile1=H.264\nvprofileurl1=video1.sdp\nvprofile2=MJPEG\nvprofileurl2=video1.mjpg\n", "GET /video1.mjpg HTTP/1.1"));
        }

        // IpCamStream: a main stream asks /ipcam/stream.cgi for profile 1 with the sound off.
        [Fact]
        public void IpCamStreamAsksProfileOneForTheMainStream()
        {
            Assert.Equal("GET /ipcam/stream.cgi?nowprofileid=1&audiostream=0 HTTP/1.1",
                Play("IpCamStream", StreamTypes.Main, "/config/stream_info.cgi", "vprofile1=MJPEG\nvprofileurl1=video1.mjpg\n",
                    "GET /ipcam/stream.cgi?nowprofileid=1&audiostream=0 HTTP/1.1")[1]);
        }

        // CameraStreamSource: the MJPEG main stream's path is the camera's network_http_s0_accessname.
        [Fact]
        public void CameraStreamSourceOpensTheHttpAccessNameOfTheMainStream()
        {
            Assert.Equal(new[] { "GET /cgi-bin/admin/getparam.cgi?videoin&network HTTP/1.1", "GET /video.mjpg HTTP/1.1" },
                Play("CameraStreamSource", StreamTypes.Main, "/cgi-bin/admin/getparam.cgi?videoin&network",
                    "network_http_s0_accessname='video.mjpg'\nnetwork_rtsp_s0_accessname='live.sdp'\n", "GET /video.mjpg HTTP/1.1"));
        }

        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x80 };

        private static readonly byte[] Pps = { 0x68, 0xC0 };

        private static readonly byte[] Slice = { 0x65, 0x88, 0x84, 0x21, 0x10 }; // first_mb 0, slice type 7 (I)

        // One camera packet: the signature 0,0,1,245, header length 40 and payload length (big-endian), stream type,
        // sequence number and source id (little-endian), then the header's frame fields, then the payload.
        private static byte[] Packet(uint sequence, byte[] payload)
        {
            var header = new byte[40];
            new byte[] { 0, 0, 1, 245 }.CopyTo(header, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(40)).CopyTo(header, 4);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(payload.Length)).CopyTo(header, 8);
            BitConverter.GetBytes(sequence).CopyTo(header, 16);
            return header.Concat(payload).ToArray();
        }

        // The camera: /config/stream_info.cgi lists one H.264 profile, its path answers with packets (SPS, PPS, slice,
        // sequence numbers counting up) until the client hangs up.
        private static TcpListener SequencedH264Camera(List<string> requests)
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
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = stream.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    const string text = "vprofilenum=1\nvprofile1=H.264\nvprofileurl1=video1.sdp\n";
                                    byte[] answer;
                                    if (line == "GET /config/stream_info.cgi HTTP/1.1")
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
                                    else if (line == "GET /video1.sdp HTTP/1.1")
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                                    else
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                                    stream.Write(answer, 0, answer.Length);
                                    for (uint sequence = 1; line == "GET /video1.sdp HTTP/1.1"; sequence += 3)
                                    {
                                        var packets = Packet(sequence, Sps).Concat(Packet(sequence + 1, Pps)).Concat(Packet(sequence + 2, Slice)).ToArray();
                                        stream.Write(packets, 0, packets.Length);
                                        Thread.Sleep(20);
                                    }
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

        // A main H.264 stream of SequenceCheckedStream, as the D-Link plug-in registers it and the camera server starts it:
        // the profile list, then the profile's path, whose packets come out as H.264 key frames.
        [Fact]
        public void SequenceCheckedStreamDeliversTheCamerasPacketsAsFrames()
        {
            var requests = new List<string>();
            var camera = SequencedH264Camera(requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dlink-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("SequenceCheckedStream", true), conParams,
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<object>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var frame = Assert.IsType<RawH264IFrame>(frames[1]);
                    var data = frame.UndecodedRefData;
                    Assert.Equal(Slice, data.Buffer.Skip(data.Offset + data.Length - Slice.Length).Take(Slice.Length).ToArray());
                }
                lock (requests) Assert.Equal(new[] { "GET /config/stream_info.cgi HTTP/1.1", "GET /video1.sdp HTTP/1.1" }, requests.Take(2).ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void FirmwareVersionIsReadFromTheHtmlInfoPage()
        {
            // The camera's /common/info.cgi wraps its key=value lines in HTML; the capabilities give "version Build: build".
            var camera = new ActiPluginTests.CgiCamera(target => target == "/common/info.cgi"
                ? "<html><body>\nmodel=DCS\n<br>version=2.01.04<br>\nbuild=1207<br>\n</body></html>" : "");
            try
            {
                var provider = new DeviceInfoProvider(ActiPluginTests.CameraOnPort(camera.Port));
                DeviceCapabilities capabilities = null;
                Exception failure = null;
                using (var done = new ManualResetEventSlim())
                {
                    provider.BeginGetCapabilities(result =>
                    {
                        try { capabilities = provider.EndGetCapabilities(result); }
                        catch (Exception ex) { failure = ex; }
                        done.Set();
                    }, null);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                Assert.Null(failure);
                Assert.Equal("2.01.04 Build: 1207", capabilities.FirmwareVersion);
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
            var camera = ComproPluginTests.HttpCamera("out1=on\nout2=off\n", requests);
            try
            {
                var device = new DLinkNipcaIoDevice(ComproPluginTests.Camera(camera));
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

        private static readonly Guid Dcs9xxType = new Guid("726D8A59-79C1-465B-9B3F-D7136DC978B0");

        private static readonly Guid Dcs950Type = new Guid("7C2154EC-4905-4C9F-A5D1-96698EE8430F");

        // MideDorRTF.cs' H264StreamProvider8 (MacroscopPlugin36's DCS-9xx/5020L type, H.264): the camera's raw
        // /dgh264.raw cut at its start codes, the key frame handed on.
        [Fact]
        public void DcsH264ChannelStreamsTheRawH264OfDgh264Raw()
        {
            var au = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF };
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var st = c.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int b = st.ReadByte();
                            if (b < 0) break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()).Split('\r')[0]);
                        var h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                        st.Write(h, 0, h.Length);
                        st.Write(au, 0, au.Length);
                        st.Write(au, 0, au.Length);
                        Thread.Sleep(5000);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs9xxType, Ip = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<H264StreamProvider8>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /dgh264.raw ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }

        // MideDorRTF.cs' FennoDorAudioProvider (the same type's sound): the main stream's sound is the GET of
        // /audio.cgi, a 44-byte WAV header and then its PCM, handed on at the header's rate.
        [Fact]
        public void DcsSoundAsksAudioCgiAndHandsOnItsPcm()
        {
            var header = new byte[44];
            Encoding.ASCII.GetBytes("RIFF").CopyTo(header, 0);
            Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(header, 8);
            BitConverter.GetBytes((ushort)1).CopyTo(header, 20);
            BitConverter.GetBytes((ushort)1).CopyTo(header, 22);
            BitConverter.GetBytes(8000).CopyTo(header, 24);
            BitConverter.GetBytes(16000).CopyTo(header, 28);
            BitConverter.GetBytes((ushort)2).CopyTo(header, 32);
            BitConverter.GetBytes((ushort)16).CopyTo(header, 34);
            Encoding.ASCII.GetBytes("data").CopyTo(header, 36);
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var c = listener.AcceptTcpClient())
                    using (var st = c.GetStream())
                    {
                        var head = new List<byte>();
                        while (!Encoding.ASCII.GetString(head.ToArray()).Contains("\r\n\r\n"))
                        {
                            int b = st.ReadByte();
                            if (b < 0) break;
                            head.Add((byte)b);
                        }
                        lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()).Split('\r')[0]);
                        var h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: audio/wav\r\nConnection: close\r\n\r\n");
                        st.Write(h, 0, h.Length);
                        st.Write(header, 0, header.Length);
                        for (byte k = 1; ; k++)
                        {
                            st.Write(Enumerable.Repeat(k, 320).ToArray(), 0, 320);
                            Thread.Sleep(20);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs9xxType, Ip = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SoundMainStream);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimarySecondary);
            try
            {
                Assert.IsType<FennoDorAudioProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames)
                    Assert.Equal(8000, Assert.IsType<Gardalor.Frames.Sound.RawPCMFrame>(frames[0].Frame).SamplesPerSecond);
                lock (requests) Assert.StartsWith("GET /audio.cgi ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }

        // MideDorRTF.cs' DLinkPtzController2 (the same type's PTZ): home and a step right are POSTed to the camera's
        // /pantiltcontrol.cgi as its single-move command (code 4 home with both 30-step distances, 5 right).
        [Fact]
        public void DcsPtzPostsHomeAndStepMovesToPanTiltControlCgi()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs9xxType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var ptz = ((CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef)).PtzController;
                Assert.IsType<DLinkPtzController2>(ptz);
                ptz.MoveToHome();
                ptz.StepMove(50, 0);
                lock (requests)
                {
                    Assert.StartsWith("POST /pantiltcontrol.cgi ", requests[0]);
                    Assert.EndsWith("\r\n\r\nPanSingleMoveDegree=30&TiltSingleMoveDegree=30&PanTiltSingleMove=4", requests[0]);
                    Assert.Matches("PanSingleMoveDegree=[1-9][0-9]*&TiltSingleMoveDegree=[0-9]+&PanTiltSingleMove=5$", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // DLinkPtzController (MacroscopPlugin36's DCS-3110 type): a DCS-5220, whose PTZ control pages lie directly under
        // /cgi-bin, is zoomed through /cgi-bin/camctrl.cgi, as it is moved home.
        [Fact]
        public void Dcs5220PtzZoomsThroughTheModelsControlPage()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.Contains("system.modelname") ? "system_modelname='DCS-5220'" :
                path.StartsWith("/cgi-bin/sysinfo.cgi") ? "PTZEnabled=7\r\n" : "OK", requests);
            try
            {
                var ptz = new DLinkPtzController("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, "admin", "secret");
                ptz.Reinitialization();
                ptz.MoveToHome();
                ptz.StepZoomIn(50);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/camctrl.cgi?move=home ", requests[requests.Count - 2]);
                    Assert.StartsWith("GET /cgi-bin/camctrl.cgi?channel=0&zoom=tele&speedzoom=2 ", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // MacroscopStreamClient.cs (MacroscopPlugin36's DCS-950, MPEG-4 over HTTP): it logs in, starts the camera's
        // session and switches its sound on with one cookie, then POSTs /goform/wv_get_video on its own socket with it.
        [Fact]
        public void Dcs950ChannelLogsInStartsTheSessionAndHandsOnItsSound()
        {
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var c = listener.AcceptTcpClient();
                        lock (open) open.Add(c);
                        var st = c.GetStream();
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)st.ReadByte());
                        var text = head.ToString();
                        int at = text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                        int length = at < 0 ? 0 : int.Parse(text.Substring(at + 15, text.IndexOf('\r', at) - at - 15).Trim());
                        var body = new byte[length];
                        for (int read = 0; read < length;)
                            read += st.Read(body, read, length - read);
                        lock (requests) requests.Add(text.Split(' ')[0] + " " + text.Split(' ')[1] + " " + Encoding.ASCII.GetString(body));
                        byte[] reply;
                        if (text.Contains("/goform/wv_get_video"))
                            reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/mixed; boundary=b\r\n\r\n");
                        else
                            reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                        st.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception) { } // the test stopped the listener
                finally { lock (open) foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dcs950Type, Ip = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsSoundOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<MacroscopStreamClient>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 4; }, 10000), string.Join("|", requests));
                lock (requests)
                {
                    Assert.Equal(new[] { "/goform/formLogin", "/goform/wv_start", "/goform/wv_set_audio", "/goform/wv_get_video" },
                        requests.Select(r => r.Split(' ')[1]).ToArray());
                    string cookie = requests[1].Split(' ')[2];
                    Assert.StartsWith("cookie=", cookie);
                    Assert.StartsWith("POST /goform/formLogin f_CookieValue=" + cookie.Substring(7) + "&f_LOGIN=", requests[0]);
                    Assert.Equal("POST /goform/wv_get_video " + cookie, requests[3]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                listener.Stop();
            }
        }

        // MacroscopStreamClient's video parts go through PayloadAssembler, which cuts them into the frames of the camera's
        // "Cell" headers (40 bytes, payload length at 0x18): a part that begins with a header is read, and a frame split
        // over two parts is completed by the bytes the second part carries before its next header.
        [Fact]
        public void PayloadAssemblerHandsOnFramesThatStartAPartOrSpanTwoParts()
        {
            Func<int, byte[]> header = length =>
            {
                var h = new byte[0x28];
                Encoding.ASCII.GetBytes("Cell").CopyTo(h, 0);
                h[0x1B] = (byte)length;
                return h;
            };
            var frames = new List<byte[]>();
            var assembler = new PayloadAssembler(new CellPacketHeader(), chunk =>
            {
                var copy = new byte[chunk.Length];
                Buffer.BlockCopy(chunk.Buffer, chunk.BeginOffset, copy, 0, chunk.Length);
                frames.Add(copy);
            });

            var first = header(6).Concat(new byte[] { 1, 2, 3 }).ToArray();
            var second = new byte[] { 4, 5, 6 }.Concat(header(2)).Concat(new byte[] { 7, 8 }).ToArray();
            assembler.Push(new Basic.Data.ByteDataChunk(first, 0, first.Length));
            assembler.Push(new Basic.Data.ByteDataChunk(second, 0, second.Length));

            Assert.Equal(new[] { new byte[] { 1, 2, 3, 4, 5, 6 }, new byte[] { 7, 8 } }, frames.ToArray());
        }

        private static readonly Guid DcsSeries7xxxType = new Guid("239DEB40-4EC4-4E95-B055-61DBD780199C");

        // A stand-in web camera: each GET is answered by the first handler whose path its request line starts with; the
        // handler writes the whole answer and may hold the connection open.
        internal static TcpListener WebCamera(List<string> requests, Dictionary<string, Action<NetworkStream>> pages)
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
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = stream.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    var page = pages.FirstOrDefault(p => line.StartsWith("GET " + p.Key));
                                    if (page.Value != null)
                                        page.Value(stream);
                                    else
                                        Text("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n")(stream);
                                }
                            }
                            catch (Exception) { } // the client hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static Action<NetworkStream> Text(string answer)
        {
            return stream => { var bytes = Encoding.ASCII.GetBytes(answer); stream.Write(bytes, 0, bytes.Length); };
        }

        internal static Action<NetworkStream> Page(string text)
        {
            return Text("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
        }

        // AudioStreamProvider6 (the NIPCA cameras' sound): the audio profile of /config/stream_info.cgi, its packets led
        // by the 0,0,1,0xF6 codec header (codec, channels, rate, bits at +28, big-endian) that picks the codec.
        [Fact]
        public void NipcaSoundChannelReadsTheAudioProfileAndDecodesByTheCodecHeader()
        {
            var requests = new List<string>();
            var payload = Enumerable.Range(0, 320).Select(i => (byte)i).ToArray();
            var header = new byte[40];
            new byte[] { 0, 0, 1, 0xF6 }.CopyTo(header, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(40)).CopyTo(header, 4);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(payload.Length)).CopyTo(header, 8);
            var codec = (ushort)MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Audio.DLink_NIPCA_AudioCodecType.MU_LAW;
            header[28] = (byte)(codec >> 8); header[29] = (byte)codec;
            header[31] = 1; // channels
            header[32] = 8000 >> 8; header[33] = 8000 & 0xFF; // sample rate
            header[35] = 8; // bits per sample
            var packet = header.Concat(payload).ToArray();
            var pages = new Dictionary<string, Action<NetworkStream>>
            {
                { "/common/info.cgi", Page("model=DCS-2132L\n") },
                { "/config/stream_info.cgi", Page("vprofilenum=1\nvprofile1=H.264\nvprofileurl1=video1.sdp\naprofilenum=1\naprofile1=G.711\naprofileurl1=/audio.cgi\n") },
                { "/audio.cgi", stream =>
                    {
                        Text("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n")(stream);
                        while (true)
                        {
                            stream.Write(packet, 0, packet.Length);
                            Thread.Sleep(20);
                        }
                    } }
            };
            var camera = WebCamera(requests, pages);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = DcsSeries7xxxType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "admin", IsSoundOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.PrimarySecondary);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimarySecondary);
                try
                {
                    Assert.Equal("AudioStreamProvider6", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        var frame = Assert.IsType<Gardalor.Frames.Sound.RawG711UFrameEx>(frames[0].Frame);
                        var data = frame.UndecodedRefData;
                        Assert.Equal(payload.Take(data.Length), data.Buffer.Skip(data.Offset).Take(data.Length));
                    }
                    lock (requests)
                        Assert.Contains("GET /audio.cgi HTTP/1.1", requests);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // A camera's digital-input helper as an alarm stream holds it: the helper reports each input whose state
        // changed to the stream's callback.
        internal static Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<T> InputsHelper<T>(string typeName, List<string> signals)
        {
            Action<int, int> signal = (input, level) => signals.Add(input + "=" + level);
            return (Basic.Device.Alarm.DigitalInputs.IDigitalInputsHelper<T>)Activator.CreateInstance(
                typeof(CameraStreamBase).Assembly.GetType(typeName, true), signal);
        }

        [Fact]
        public void DLinkNipcaInputsHelperNumbersTheInputsFromZeroAndSkipsAStateOtherThanOnOrOff()
        {
            var signals = new List<string>();
            var helper = InputsHelper<string>("MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Alarm.DLink_NIPCA_IOHelper", signals);
            helper.ProcessAlarmInData("input1=on\r\ninput2=off\r\ninput3=unknown\r\n");
            helper.ProcessAlarmInData("input1=on\r\ninput2=on\r\n");
            // The reply is read right to left, so the last input comes first.
            Assert.Equal(new[] { "1=0", "0=1", "1=1" }, signals);
        }

        internal static ConnectionParameters CameraParams(TcpListener camera)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dlink-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A camera's web server on loopback: records each request line and answers the n-th request (from 0) with the
        // body given for it, until stopped.
        internal static TcpListener HttpCamera(Func<int, string> bodies, List<string> requests)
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

        // The relay of MacroscopPlugin36's first device type (Http.cs, DigitalOutputController2): re-initialising sets
        // output 1 low, switching an output on asks setdo.cgi for "H".
        [Fact]
        public void DigitalOutputController2SendsLowOnResetAndHighForOn()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => "OK", requests);
            try
            {
                var controller = new DigitalOutputController2(CameraParams(camera));
                controller.Reinitialization();
                controller.SetOutput(2, 1);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/setdo.cgi?do1=L HTTP", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/setdo.cgi?do2=H HTTP", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // Its input stream (Http.cs, DigitalInputMonitor): started as a channel starts it, it reads /cgi-bin/getdi.cgi
        // once for the inputs' first states, then polls it and reports the input whose state changed ("di2" is the
        // server's input 2, "H" level 1).
        [Fact]
        public void DigitalInputMonitorReportsTheInputWhoseStateChanged()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => index == 0 ? "di1=L\r\ndi2=L\r\n" : "di1=L\r\ndi2=H\r\n", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var driver = new DigitalInputMonitor(CameraParams(camera), new SubStreamParameters(StreamTypes.Main));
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
                        Assert.Equal(2, events[0].InputNumber);
                        Assert.Equal(1, events[0].Level);
                        Assert.Single(events);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/getdi.cgi HTTP", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // DigitalInputMonitor: an input missing from the first read that a later poll gives counts as changed, and the
        // polling goes on.
        [Fact]
        public void DigitalInputMonitorReportsAnInputMissingFromTheFirstRead()
        {
            var requests = new List<string>();
            var camera = HttpCamera(index => index == 0 ? "di1=L\r\n" : "di1=L\r\ndi2=H\r\n", requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var driver = new DigitalInputMonitor(CameraParams(camera), new SubStreamParameters(StreamTypes.Main));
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
                        Assert.Equal(2, events[0].InputNumber);
                        Assert.Equal(1, events[0].Level);
                    }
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

        // A stand-in camera: notes "METHOD path" (path unescaped) of each request, one request a connection, and answers
        // with the text the responder gives for the path.
        private static TcpListener LegacyPtzCamera(List<string> requests, Func<string, string> answer = null)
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
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            if (parts.Length < 2) continue;
                            string path = Uri.UnescapeDataString(parts[1]);
                            lock (requests) requests.Add(parts[0] + " " + path);
                            string text = answer == null ? "OK" : answer(path);
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + text.Length +
                                "\r\nConnection: close\r\n\r\n" + text);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Address(TcpListener camera)
        {
            return "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
        }

        // The driver as MacroscopPlugin36 makes it: new LegacyPtzDriver(conParam.Address, conParam.Login, conParam.Password).
        private static PtzControllerBase Driver(TcpListener camera)
        {
            return (PtzControllerBase)Activator.CreateInstance(
                typeof(PtzControllerBase).Assembly.GetType("MideDor.LegacyPtzDriver", true), Address(camera), "admin", "admin");
        }

        // The request loop a continuous move or zoom started.
        private static WorkerThread Loop(PtzControllerBase ptz)
        {
            return (WorkerThread)typeof(PtzControllerBase).Assembly.GetType("MideDor.CgiPtzDriver", true)
                .GetField("_requestLoop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ptz);
        }

        private static string SysInfo(string ptzEnabled)
        {
            return "CameraName=Gate cam\r\nPTZEnabled=" + ptzEnabled + "\r\nPresetName1-1=Door\r\nPresetName2-1=Yard\r\n" +
                "PresetName1-2=Roof\r\n";
        }

        // Initialisation reads sysinfo.cgi: the presets are the names of the first group only, then auto focus is sent;
        // a preset index goes to recall.cgi by its name.
        [Fact]
        public void LegacyPtzDriverKeepsTheFirstPresetGroupAndRecallsByName()
        {
            var requests = new List<string>();
            var camera = LegacyPtzCamera(requests, path => path.StartsWith("/cgi-bin/sysinfo.cgi") ? SysInfo("31") : "OK");
            try
            {
                var ptz = Driver(camera);
                ptz.Reinitialization();
                Assert.Equal(new[] { "Door", "Yard" }, ptz.GetPresetsNames());
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                ptz.SetPresetPosition(1);
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/sysinfo.cgi", "GET /cgi-bin/camctrl.cgi?focus=auto", "GET /cgi-bin/recall.cgi?recall=Yard"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A camera whose PTZEnabled lacks the pan bit (4) is refused: initialisation throws and sets no presets.
        [Fact]
        public void LegacyPtzDriverRefusesACameraWithoutPan()
        {
            var requests = new List<string>();
            var camera = LegacyPtzCamera(requests, path => SysInfo("25"));
            try
            {
                var ptz = Driver(camera);
                var error = Assert.Throws<Exception>(() => ptz.Reinitialization());
                Assert.Contains("поворота", error.Message);
                Assert.Null(ptz.GetPresetsNames());
            }
            finally { camera.Stop(); }
        }

        // A continuous move repeats the pan and the tilt request in turn (speed 100 = 5) until Stop ends the loop.
        [Fact]
        public void LegacyPtzDriverRepeatsAMoveUntilStopped()
        {
            var requests = new List<string>();
            var camera = LegacyPtzCamera(requests);
            WorkerThread loop = null;
            try
            {
                var ptz = Driver(camera);
                ptz.ContiniousMove(100, -100);
                loop = Loop(ptz);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 4; }, 10000));
                ptz.Stop();
                Assert.True(loop.JoinWithTimeout(10000));
                string[] seen;
                lock (requests) seen = requests.Take(4).ToArray();
                Assert.Equal(new[]
                {
                    "GET /cgi-bin/camctrl.cgi?&speedpan=5&move=right", "GET /cgi-bin/camctrl.cgi?&speedtilt=5&move=down",
                    "GET /cgi-bin/camctrl.cgi?&speedpan=5&move=right", "GET /cgi-bin/camctrl.cgi?&speedtilt=5&move=down"
                }, seen);
            }
            finally
            {
                if (loop != null) loop.Stop();
                camera.Stop();
            }
        }

        // CleanUp (the host's call when the channel closes) ends a running zoom loop.
        [Fact]
        public void LegacyPtzDriverCleanUpEndsTheZoomLoop()
        {
            var requests = new List<string>();
            var camera = LegacyPtzCamera(requests);
            WorkerThread loop = null;
            try
            {
                var ptz = Driver(camera);
                ptz.ContiniousZoomIn(100);
                loop = Loop(ptz);
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count >= 1; }, 10000));
                ptz.CleanUp();
                Assert.True(loop.JoinWithTimeout(10000));
                lock (requests) Assert.Equal("GET /cgi-bin/camctrl.cgi?speedzoom=5&zoom=tele", requests[0]);
            }
            finally
            {
                if (loop != null) loop.Stop();
                camera.Stop();
            }
        }

        // The D-Link chunk reader skips bytes ahead of a chunk's start marker (a stream joined mid-chunk) and reads the
        // chunk, its length the two little-endian sizes after the marker.
        [Fact]
        public void SignatureFrameReaderSkipsBytesBeforeTheFirstStartMarker()
        {
            byte[] chunk = { 0x00, 0x00, 0x01, 0xF5, 12, 0, 0, 0, 4, 0, 0, 0, 0xAA, 0xBB, 0xCC, 0xDD };
            var reader = new SignatureFrameReader(new MemoryStream(new byte[] { 1, 2, 3 }.Concat(chunk).ToArray()));
            Assert.Equal(chunk, reader.ReadFrame());
        }

        // The DCS cameras' loudspeaker (SpeakerStream, MacroscopPlugin36's AudioDirect): after the HEAD probe it posts to
        // /dev/speaker.cgi on a kept-alive connection, sends 4 bytes, then one packet a frame: a 40-byte header announcing a
        // 1024-byte buffer and the buffer; the bytes after a shorter frame are zero, not those of the frame before.
        [Fact]
        public void SpeakerSendsEachFrameInAFullBufferClearedAfterTheFrame()
        {
            var packets = new List<byte[]>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            if (!head.ToString().StartsWith("POST /dev/speaker.cgi "))
                            {
                                var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                                stream.Write(reply, 0, reply.Length);
                                continue;
                            }
                            for (int i = 0; i < 4; i++)
                                stream.ReadByte();
                            while (true)
                            {
                                var packet = new byte[40 + 1024];
                                int read = 0;
                                for (int n; read < packet.Length && (n = stream.Read(packet, read, packet.Length - read)) > 0; read += n) { }
                                if (read < packet.Length)
                                    break;
                                lock (packets) packets.Add(packet);
                            }
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dlink-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var camera = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(PtzControllerBase).Assembly.GetType("SpeakerStream", true);
            try
            {
                service.SendSound(new Gardalor.Frames.Sound.RawG711UFrame(new ByteArrayReference(Enumerable.Repeat((byte)0x31, 8).ToArray())));
                Assert.True(SpinWait.SpinUntil(() => { lock (packets) return packets.Count >= 1; }, 10000));
                service.SendSound(new Gardalor.Frames.Sound.RawG711UFrame(new ByteArrayReference(Enumerable.Repeat((byte)0x32, 4).ToArray())));
                Assert.True(SpinWait.SpinUntil(() => { lock (packets) return packets.Count >= 2; }, 10000));
                lock (packets)
                {
                    Assert.Equal(Enumerable.Repeat((byte)0x31, 8), packets[0].Skip(40).Take(8));
                    Assert.Equal(Enumerable.Repeat((byte)0x32, 4).Concat(Enumerable.Repeat((byte)0, 1020)), packets[1].Skip(40));
                }
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                listener.Stop();
            }
        }
    }
}
