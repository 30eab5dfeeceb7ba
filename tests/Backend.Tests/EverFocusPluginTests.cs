using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;
using Xunit;

namespace Backend.Tests
{
    // The EverFocus plug-in (006 EverFocusPlugin.cs) loaded by the server's plug-in host, and its drivers against
    // stand-in cameras on 127.0.0.1: the cgiStream driver (CgiStreamProvider2 on StreamProviderBase6 and
    // DevEverFocus.cs' CgiStreamClient) streaming through a channel of its EAN 850A type; two-way audio
    // (PlugIn/AudioUploadProvider, AudioTransmitStream); the PTZ controllers of 006_MideDor/src on 003's
    // PtzControllerBase (Epn3600PtzController, CgiPtzController5, PsiaSerialPtzController). Camera, Address and Params
    // serve other plug-ins' tests.
    [Collection("LogFacade.LogManager")]
    public class EverFocusPluginTests
    {
        private const string Ean850AType = "E2644BF6-706A-432B-B5BB-CA73E09E7931";

        private static readonly byte[] AccessUnit = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x80, 0, 0, 0, 1, 0x68, 0xC0, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21, 0x10 };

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
            return Uri.UnescapeDataString(Encoding.ASCII.GetString(bytes.ToArray()));
        }

        // One cgiStream packet: the 48-byte header (signature, payload length big-endian, channel byte 15), the payload
        // and the 4-byte trailer.
        private static byte[] Packet(byte channel, byte[] payload)
        {
            var header = new byte[48];
            new byte[] { 0xA7, 0x4F, 0x80, 0xE6 }.CopyTo(header, 0);
            header[6] = (byte)(payload.Length >> 8);
            header[7] = (byte)payload.Length;
            header[15] = channel;
            return header.Concat(payload).Concat(new byte[4]).ToArray();
        }

        // An EverFocus camera's cgiStream CGI on loopback: notes each request; answers the settings query, the channel
        // selection (with the session id "CID", when cid is given) and the session's stream (its video packets, endless).
        private static TcpListener CgiStreamCamera(List<string> requests, string cid)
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
                            string request = ReadRequest(stream);
                            lock (requests) requests.Add(request);
                            try
                            {
                                string body = request.Contains("00010601") && cid != null ? "<CMD>00010601<CID>" + cid + "</CID></CMD>"
                                    : "<CMD>00030102<STREAMID>1<FORMAT>H264</FORMAT></STREAMID></CMD>";
                                if (!request.Contains("sessionid="))
                                {
                                    var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\n\r\n" + body);
                                    stream.Write(answer, 0, answer.Length);
                                    continue;
                                }
                                var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                                stream.Write(head, 0, head.Length);
                                var packets = Packet(0x91, new byte[] { 1, 2 }).Concat(Packet(0x86, AccessUnit)).ToArray();
                                for (;; Thread.Sleep(40))
                                    stream.Write(packets, 0, packets.Length);
                            }
                            catch (IOException) { } // the driver hung up
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServersPluginHostRegistersTheEverFocusTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("EverFocus EAN 850A", types[new Guid(Ean850AType)].DevTypeBrandName + " " + types[new Guid(Ean850AType)].DevTypeModelName);
            Assert.Equal("EverFocus EAN 23xx, EDN 22xx", types[new Guid("1C0E3BA7-8C39-4E32-8BD7-4D00EC80CAC9")].DevTypeBrandName + " " + types[new Guid("1C0E3BA7-8C39-4E32-8BD7-4D00EC80CAC9")].DevTypeModelName);
        }

        // cgiStream: an EAN 850A JPEG channel asks the camera's CGI for stream 1 ("01:01"), opens the session the answer's
        // CID names and hands on the video packets (channel byte 0x86, folded to 0x85) as H.264 frames; the sound
        // packets (0x91) are not asked for.
        [Fact]
        public void Ean850AChannelStreamsTheCamerasCgiStreamSession()
        {
            var requests = new List<string>();
            var camera = CgiStreamCamera(requests, "4711");
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(Ean850AType),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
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
                Assert.IsType<CgiStreamProvider2>(driver);
                lock (frames)
                {
                    var data = Assert.IsAssignableFrom<Gardalor.Frames.Video.RawH264Frame>(frames[0].Frame).UndecodedRefData;
                    Assert.Contains((byte)0x65, data.Buffer.Skip(data.Offset).Take(data.Length));
                }
                lock (requests)
                {
                    var session = requests.SkipWhile(r => !r.Contains("<CMD>00010601")).ToList();
                    Assert.Contains("<STREAM>01:01</STREAM>", session[0]);
                    Assert.StartsWith("GET /cgi-bin/cgiStream?sessionid=4711&video=1 ", session[1]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), session[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The session opens only with a session id: an answer to the channel selection without CID ends the open before
        // the stream is asked for.
        [Fact]
        public void SessionWithoutSessionIdDoesNotOpenTheStream()
        {
            var requests = new List<string>();
            var camera = CgiStreamCamera(requests, null);
            try
            {
                var client = new CgiStreamClient(new NetworkCredential("admin", "secret"), "127.0.0.1", ((IPEndPoint)camera.LocalEndpoint).Port, 2, false, 10000, EanStreamType.VideoOnly, 133, 145);
                Assert.False(client.Open());
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Contains("<STREAM>02:02</STREAM>", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The channel selection goes as one CMD element holding its parameters: the events-only session of the motion
        // zones (ArGV2ByteStreamReceiver) and the video session of CgiStreamClient both send 00010601 with their
        // LIVEV, LIVEA and LIVEEVENT inside the command.
        [Fact]
        public void ChannelSelectionSendsOneCommandElementHoldingItsParameters()
        {
            var requests = new List<string>();
            var camera = CgiStreamCamera(requests, "4711");
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var clients = new CgiStreamClient[]
                {
                    new ArGV2ByteStreamReceiver(new NetworkCredential("admin", "secret"), "127.0.0.1", port, false, 10000, EanStreamType.MotionDetection, 0x8A),
                    new CgiStreamClient(new NetworkCredential("admin", "secret"), "127.0.0.1", port, 2, false, 10000, EanStreamType.VideoOnly, 133, 145),
                };
                foreach (var client in clients)
                {
                    Assert.True(client.Open());
                    client.Close();
                }
                lock (requests)
                {
                    var selections = requests.Where(r => r.Contains("00010601")).ToList();
                    Assert.Equal(2, selections.Count);
                    var events = selections.Select(r => r.Substring(r.IndexOf("xml=") + 4, r.IndexOf(" HTTP/") - r.IndexOf("xml=") - 4))
                        .Select(xml => System.Xml.Linq.XElement.Parse(xml)).ToList();
                    Assert.All(events, cmd => Assert.Equal("00010601", cmd.Nodes().OfType<System.Xml.Linq.XText>().First().Value));
                    Assert.Equal(new[] { "ON", "OFF" }, events.Select(cmd => cmd.Element("LIVEEVENT").Value).ToArray());
                    Assert.Equal("02:02", events[1].Element("LIVEV").Element("STREAM").Value);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static ConnectionParameters Params(TcpListener listener)
        {
            new BasicPlugin().Initialize(new Gardalor.ServerPluginHost(new Gardalor.McLogMgr(Path.Combine(Path.GetTempPath(), "ever-focus-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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

        // EverFocus talk-back (AudioTransmitStream, HTTP POST held open on the camera's audio port 7878): the codec the
        // camera's audio settings select (G.711 here) fixes the chunk of 512 bytes; the Basic-authorized POST header
        // goes first, then the queued sound in whole chunks.
        [Fact]
        public void EverFocusTalkBackPostsTheSoundInChunksOfItsCodecAfterTheAuthorizedHeader()
        {
            var requests = new List<string>();
            var web = BewardPluginTests.WebCamera(request => "AudioEncoding=pcm\r\n", requests);
            var audio = new TcpListener(IPAddress.Loopback, 7878); // the port the driver always sends to
            audio.Start();
            var received = new List<byte>();
            var chunkDone = new ManualResetEventSlim();
            var headerDone = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = audio.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string header = BewardPluginTests.ReadRequest(stream);
                        lock (received) received.AddRange(Encoding.ASCII.GetBytes(header));
                        headerDone.Set();
                        for (int i = 0, b; i < 512 && (b = stream.ReadByte()) >= 0; i++)
                            lock (received) received.Add((byte)b);
                        chunkDone.Set();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();

            var camera = BewardPluginTests.Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>());
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(AudioTransmitStream);
            var sound = Enumerable.Range(0, 640).Select(i => (byte)(i % 251)).ToArray();
            try
            {
                // The first frame opens the stream (sound sent before the camera's codec is known is dropped).
                service.SendSound(new RawG711UFrame(new ByteArrayReference(new byte[160])));
                Assert.True(headerDone.Wait(10000));
                for (int i = 0; i < 4; i++)
                    service.SendSound(new RawG711UFrame(new ByteArrayReference(sound.Skip(160 * i).Take(160).ToArray())));
                Assert.True(chunkDone.Wait(10000));
                lock (received)
                {
                    string text = Encoding.ASCII.GetString(received.ToArray());
                    Assert.StartsWith("POST /cgi-bin/audio/transmit.cgi HTTP/1.1\r\n", text);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", text);
                    int body = text.IndexOf("\r\n\r\n") + 4;
                    Assert.Equal(sound.Take(512).ToArray(), received.Skip(body).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /config.cgi?action=list&group=Audio ", requests.Single());
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                audio.Stop();
                web.Stop();
            }
        }

        // Epn3600PtzController: a pan left at 60 with a tilt at 30 is one pan/tilt frame posted to cgiStream: reverse flag
        // 1 (left), speed codes 0x1F (51-75) and 0x14 (26-50), checksum 28 + 31 + 20 + 1.
        [Fact]
        public void Epn3600PostsAPanTiltFrameWithSpeedCodesAndChecksum()
        {
            var requests = new List<string>();
            var camera = EasynPluginTests.Camera(requests);
            try
            {
                var ptz = new Epn3600PtzController(EasynPluginTests.Address(camera), "admin", "admin", Guid.NewGuid());
                ptz.ContiniousMove(-60, 30);
                lock (requests) Assert.Equal(new[]
                {
                    "POST /cgi-bin/cgiStream video=2&xml=<CMD>00080101<TEXT>0xFC:0x01:0x20:0x00:0x1F:0x00:0x14:0x50</TEXT></CMD>"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // Epn3600PtzController: a click on the vertical centre line above the centre moves up right (code 0x17) with pan
        // 0 and tilt 50 - 120 * 100 / 480 = 25, checksum 28 + 23 + 0 + 25.
        [Fact]
        public void Epn3600MovesUpRightToAClickOnTheCentreLineAboveTheCentre()
        {
            var requests = new List<string>();
            var camera = EasynPluginTests.Camera(requests);
            try
            {
                var ptz = new Epn3600PtzController(EasynPluginTests.Address(camera), "admin", "admin", Guid.NewGuid());
                ptz.MoveTo(new System.Drawing.Point(320, 120), new System.Drawing.Size(640, 480));
                lock (requests) Assert.Equal(new[]
                {
                    "POST /cgi-bin/cgiStream video=2&xml=<CMD>00080101<TEXT>0xFC:0x17:0x20:0x00:0x00:0x00:0x19:0x4C</TEXT></CMD>"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A stand-in camera: notes "METHOD path [body]" (path unescaped) of each request, one request a connection, and answers with
        // the text the responder gives for the path.
        internal static TcpListener Camera(List<string> requests, Func<string, string> answer = null)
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
                            string path = Uri.UnescapeDataString(parts[1]);
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(parts[0] + " " + path + (body.Length > 0 ? " " + body : ""));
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

        internal static string Address(TcpListener camera)
        {
            return "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
        }

        // CgiPtzController5 (EverFocus): a zoom step is the zoom-in frame, then the stop frame, through cgiStream.
        [Fact]
        public void CgiPtzController5StepsZoomWithZoomThenStopFrames()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new CgiPtzController5(Address(camera), "admin", "admin");
                ptz.StepZoomIn(1);
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>0xFA:0x0B:0x20:0x00:0xA0:0x00:0x45</TEXT></CMD>",
                    "GET /cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>0xFA:0x01:0x20:0x00:0x00:0x00:0x1B</TEXT></CMD>"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // PsiaSerialPtzController: initialisation takes the serial port from the camera's first PTZ channel id; Stop then
        // puts the stop frame to that port's command.
        [Fact]
        public void PsiaSerialSendsStopToThePortTheCameraNames()
        {
            var requests = new List<string>();
            var camera = Camera(requests, path => path == "/PSIA/PTZ/channels"
                ? "<PTZChannelList xmlns=\"urn:psialliance-org\"><PTZChannel><id>3</id></PTZChannel></PTZChannelList>" : "");
            try
            {
                var ptz = new PsiaSerialPtzController(Address(camera), "admin", "admin", Guid.NewGuid());
                ptz.Reinitialization();
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "GET /PSIA/PTZ/channels",
                    "PUT /PSIA/System/Serial/ports/3/command <SerialCommand version=\"1.0\" xmlns=\"urn:psialliance-org\"><serialPortId>" +
                    "</serialPortId><chainNo>0</chainNo><command>FA01200000001B</command></SerialCommand>"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
