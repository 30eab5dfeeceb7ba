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
    // The Sigma plug-in (SigmaPlugin, its type registered by DevTypeRegistrar) loaded by the server's plug-in host. Its
    // camera service, as the host builds it for a channel, gives each of the four stream slots the driver of its own
    // stream's format: Main/Sub take the main stream's format and Aux/SubAux the alternative one's (Sub is the main
    // stream's secondary slot, PrimarySecondary, where the server's CameraService puts the main stream's sound, not
    // ExtraStream, Aux's slot). An ivs01 channel's MJPEG main stream (MjpegFrameSource2 on MicroDigitalSourceBase, on
    // 003's HttpMediaStreamProviderBase) plays from a stand-in MicroDigital device on 127.0.0.1: its /admin/sysinfo.asp
    // names a recorder, its fwstream.cgi answers parts of a 50-byte frame header and a JPEG. The channel's PTZ and
    // outputs, through the channel the plug-in makes from the server's registry, drive a stand-in on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class SigmaPluginTests
    {
        private static readonly Guid Ivs01 = new Guid("FF095B66-1453-4A97-B494-D0DEC5674085");

        [Fact]
        public void SigmaServiceGivesEachStreamPairTheDriverOfItsOwnFormat()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var cameraService = (CameraStreamProvider)registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "sigma", DevTypeId = Ivs01, Ip = "127.0.0.1:80",
                Login = "admin", Password = "admin", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                UseAlternativeStream = true,
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            Assert.Equal(typeof(H264FrameSource), cameraService.StreamClasses[ChannelStreamTypes.Primary]);
            Assert.Equal(typeof(H264FrameSource), cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary]);
            Assert.Equal(typeof(MjpegFrameSource2), cameraService.StreamClasses[ChannelStreamTypes.ExtraStream]);
            Assert.Equal(typeof(MjpegFrameSource2), cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream]);
        }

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

        internal static CameraStreamProvider Channel(string devType, TcpListener camera, VideoStreamFormats format)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsPTZ = true, IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
            IpDevicesCommon.SystemStarted = true;
            return (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        internal static List<string> Lines(List<string> requests)
        {
            lock (requests) return requests.Select(r => r.Substring(0, r.IndexOf(" HTTP/", StringComparison.Ordinal))).ToList();
        }

        // The Sigma type (DevTypeRegistrar): its PTZ is the fw CGI family's FwPtzController (home is PtzCode 260), its output
        // the family's camera-control POST.
        [Fact]
        public void SigmaPtzAndOutputGoOverTheFwCgis()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", requests);
            try
            {
                var channel = Channel(SigmaPlugin.SigmaDeviceGuid, camera, VideoStreamFormats.H264);
                var ptz = channel.GetPtzController();
                Assert.Equal("FwPtzController", ptz.GetType().Name);
                ptz.MoveToHome();
                channel.GetDigitalOutputsController().SetOutput(1, 1);
                Assert.Equal(new[] { "GET /cgi-bin/fwptzctr.cgi?FwModId=0&PortId=0&PtzCode=260&PtzParm=0&RcvData=NO&FwCgiVer=0x0001",
                    "POST /cgi-bin/admin/fwcamctlset.cgi" }, Lines(requests));
                lock (requests) Assert.EndsWith("\r\n\r\nAlarmOut1=1", requests[1]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
