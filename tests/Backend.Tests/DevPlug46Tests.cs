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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part devPlug46, session 22): the Sigma plug-in (SigmaPlugin, its type registered by
    // DevTypeRegistrar) loaded by the server's plug-in host, and an ivs01 channel's MJPEG main stream (MjpegFrameSource2
    // on MicroDigitalSourceBase, on 003's HttpMediaStreamProviderBase) from a stand-in MicroDigital device on 127.0.0.1:
    // its /admin/sysinfo.asp names a recorder, its fwstream.cgi answers parts of a 50-byte frame header and a JPEG. The
    // Aksilium plug-in (AksiliumPlugin, its base model registered by CameraTypeRegistration) and that model's device
    // archive (ArchiveFragmentProvider11 over ArchiveFileQuery) listing the record files of a stand-in DVRIP device's file
    // query on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug46Tests
    {
        private static readonly Guid Ivs01 = new Guid("FF095B66-1453-4A97-B494-D0DEC5674085");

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
            string request = Encoding.ASCII.GetString(bytes.ToArray());
            return request.Substring(0, request.IndexOf("\r\n"));
        }

        // The device: the system page names an MDR-i0004 recorder; the stream sends `part` every 20 ms until the driver
        // hangs up.
        private static TcpListener Device(List<string> requests, byte[] part)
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
                                    string line = ReadRequest(stream);
                                    if (line == null)
                                        return;
                                    lock (requests) requests.Add(line);
                                    if (line.StartsWith("GET /admin/sysinfo.asp "))
                                    {
                                        var page = Encoding.ASCII.GetBytes("var SYS_MODEL = \"MDR-i0004\";\r\n");
                                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n");
                                        stream.Write(head, 0, head.Length);
                                        stream.Write(page, 0, page.Length);
                                        return;
                                    }
                                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                                    stream.Write(answer, 0, answer.Length);
                                    while (true)
                                    {
                                        stream.Write(part, 0, part.Length);
                                        Thread.Sleep(20);
                                    }
                                }
                            }
                            catch (Exception) { } // the driver hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The type registered by the plug-in host; the channel's main stream asks the recorder's first camera
        // (ServerId 0, PortId 0) of fwstream.cgi and hands on each part's JPEG, read past its 50-byte header (the
        // frame type byte, then the header's length less 4 at byte 4), as an MJPEG frame.
        [Fact]
        public void SigmaChannelStreamsTheJpegOfEachFwstreamFrame()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Sigma ivs01", registry.DevTypes[Ivs01].DevTypeBrandName + " " + registry.DevTypes[Ivs01].DevTypeModelName);
            var picture = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };
            var header = new byte[50];
            header[0] = (byte)MideDor.DevCon.MicroDigital.Video.JesType.MJPEG;
            header[7] = 46;
            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\n\r\n").Concat(header).Concat(picture)
                .Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var device = Device(requests, part);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "sigma", DevTypeId = Ivs01, Ip = "127.0.0.1:" + ((IPEndPoint)device.LocalEndpoint).Port,
                    Login = "admin", Password = "admin", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.Primary);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegFrameSource2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        var data = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[1].Frame).UndecodedRefData;
                        Assert.Equal(picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                device.Stop();
            }
            lock (requests)
            {
                Assert.StartsWith("GET /admin/sysinfo.asp ", requests[0]);
                Assert.StartsWith("GET /cgi-bin/fwstream.cgi?ServerId=0&PortId=0&PauseTime=0&AppKey=", requests[1]);
            }
        }

        private static readonly Guid AksiliumIp = new Guid("0CA7E93A-4242-4C7A-BBA0-ACC674410CF0");
        private static readonly Guid AksiliumMotor = new Guid("0B9CBBCA-AE3C-4A9E-96B2-2193052B2CAD");

        // A packet of the device: its 20-byte header (0x1ff, session 0x0B, sequence, command, length), then the text.
        private static byte[] Packet(ushort command, string text)
        {
            var body = Encoding.ASCII.GetBytes(text);
            return new byte[] { 0xFF, 1, 0, 0, 0x0B, 0, 0, 0, 0, 0, 0, 0, 0, 0 }.Concat(BitConverter.GetBytes(command))
                .Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
        }

        // The command id and text of the packet the driver sends.
        private static string Read(NetworkStream stream)
        {
            var header = new byte[20];
            StreamExtensions.ReadFully(stream, header, 0, 20);
            var body = new byte[BitConverter.ToInt32(header, 16)];
            StreamExtensions.ReadFully(stream, body, 0, body.Length);
            return BitConverter.ToUInt16(header, 14) + " " + Encoding.ASCII.GetString(body);
        }

        // The device on its port 34567 (mapped to the stand-in's port): answers the login with session 0x0B and the file
        // query (1440) with its list (1441) of two files.
        private static TcpListener DvripDevice(List<string> commands)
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
                        lock (commands) commands.Add(Read(stream));
                        var login = Packet(1001, "{ \"Ret\" : 100, \"AliveInterval\" : 20, \"SessionID\" : \"0x0000000B\" }\n");
                        stream.Write(login, 0, login.Length);
                        lock (commands) commands.Add(Read(stream));
                        var list = Packet(1441, "{ \"Name\" : \"OPFileQuery\", \"OPFileQuery\" : [ " +
                            "{ \"BeginTime\" : \"2026-12-16 10:00:00\", \"EndTime\" : \"2026-12-16 10:15:00\", \"FileName\" : \"/idea0/2026-12-16/001/10.00.00-10.15.00[R][@1][0].h264\" }, " +
                            "{ \"BeginTime\" : \"2026-12-16 10:15:00\", \"EndTime\" : \"2026-12-16 10:20:30\", \"FileName\" : \"/idea0/2026-12-16/001/10.15.00-10.20.30[R][@2][0].h264\" } ], " +
                            "\"Ret\" : 100, \"SessionID\" : \"0x0000000B\" }\n");
                        stream.Write(list, 0, list.Length);
                        stream.ReadByte(); // until the driver hangs up
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Both Aksilium types registered by the plug-in host; the base model's device archive logs in on its own
        // connection, asks the files from the range's start (local time) with the session it got, and gives each file
        // of the answer as a fragment of its times in UTC.
        [Fact]
        public void AksiliumArchiveGivesTheFilesOfTheDevicesFileQueryAsFragments()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Aksilium IP-xxx xxx (xxx)", registry.DevTypes[AksiliumIp].DevTypeBrandName + " " + registry.DevTypes[AksiliumIp].DevTypeModelName);
            Assert.Equal("Aksilium IP-xxx xxx (xxx) SD,Motor", registry.DevTypes[AksiliumMotor].DevTypeBrandName + " " + registry.DevTypes[AksiliumMotor].DevTypeModelName);
            var commands = new List<string>();
            var device = DvripDevice(commands);
            try
            {
                var cameraService = (CameraStreamProvider)registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "aksilium", DevTypeId = AksiliumIp, Ip = "127.0.0.1", Login = "admin", Password = "",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var start = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Local);
                var fragments = ((ArchiveFragmentProvider)cameraService.AnalystControllerSource).GetArchiveFragments(start.ToUniversalTime(), start.AddHours(1).ToUniversalTime());

                Assert.Equal(new[] { start, start.AddMinutes(15) }.Select(t => t.ToUniversalTime()), fragments.Select(f => f.StartTime));
                Assert.Equal(new[] { start.AddMinutes(15), start.AddMinutes(20.5) }.Select(t => t.ToUniversalTime()), fragments.Select(f => f.EndTime));
                lock (commands)
                {
                    Assert.StartsWith("1000 { \"EncryptType\" : \"MD5\", \"LoginType\" : \"DVRIP-Web\"", commands[0]);
                    Assert.StartsWith("1440 { \"Name\": \"OPFileQuery\",\"OPFileQuery\": {\"BeginTime\": \"2026-12-16 10:00:00\",", commands[1]);
                    Assert.EndsWith("\"SessionID\": \"0x0000000B\" }", commands[1]);
                }
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
