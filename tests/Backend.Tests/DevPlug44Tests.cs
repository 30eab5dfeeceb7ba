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
    // Issues 24, 29-31 (part devPlug44, session 22): the Surveon and Easyn plug-ins (SurveonDevicePlugin, EasynDevicePlugin)
    // loaded by the server's plug-in host; a channel of each made through the registry as the server makes it, streaming
    // from a stand-in camera on 127.0.0.1: a Surveon CAM-1320's main stream (ValidatedMotionStreamProvider over
    // TcpStreamSession; DevAF4Tests' web server with the Surveon login, and the camera's TCP video port it names), an Easyn
    // F series' main stream (FSeriesStreamer, the H3 series' RTSP tunnelled in one HTTP GET).
    [Collection("LogFacade.LogManager")]
    public class DevPlug44Tests
    {
        private static readonly Guid Cam1320 = new Guid("0CEB58CB-93CE-4946-8364-28753C23ED9E");

        private static readonly byte[] Idr = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static readonly Guid EasynF = new Guid("23F3466F-413E-4ec2-8F99-2F452E0A015C");

        [Fact]
        public void ServersPluginHostRegistersTheSurveonAndEasynTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Surveon CAM-1320,3351,4311", types[Cam1320].DevTypeBrandName + " " + types[Cam1320].DevTypeModelName);
            Assert.Equal("CAM-1301", types[new Guid("0AB2B291-9068-429C-BB7A-AE0CCE4FB446")].DevTypeModelName);
            Assert.Equal("Easyn F series", types[EasynF].DevTypeBrandName + " " + types[EasynF].DevTypeModelName);
            Assert.Equal(new[] { "F1 series", "H series", "H3 series" }, new[] { "8693F740-5920-40B7-923A-A7D1C9035D41",
                "553ADEA0-FE62-46cb-9EC2-8A70CB1FD262", "654042C2-6E8F-4E13-B5CC-3FAE3D823B74" }.Select(id => types[new Guid(id)].DevTypeModelName));
        }

        // The camera's video port: reads the PLAY line, answers its 512 bytes, then sends the record (64-byte header:
        // 40 00 <channel> 00, frame type 0x10 at byte 4, the payload's length at bytes 10-12) three times and keeps the line open.
        private static TcpListener TcpCamera(byte[] payload, List<string> requests)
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
                        stream.ReadTimeout = 10000;
                        var request = new StringBuilder();
                        while (!request.ToString().EndsWith("password=secret"))
                            request.Append((char)stream.ReadByte());
                        lock (requests) requests.Add(request.ToString());
                        stream.Write(new byte[512], 0, 512);
                        var header = new byte[64];
                        header[0] = 0x40;
                        header[4] = 0x10;
                        header[10] = (byte)payload.Length;
                        for (int i = 0; i < 3; i++)
                        {
                            stream.Write(header, 0, header.Length);
                            stream.Write(payload, 0, payload.Length);
                        }
                        while (stream.ReadByte() >= 0) { }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // CAM-1320 with an H.264 main stream: the driver logs in, takes the TCP port (field 1 of GetCameraParameter.cgi's
        // answer), asks it for channel 0 with the channel's credentials and hands on the key frame of the records.
        [Fact]
        public void Cam1320ChannelStreamsTheKeyFrameFromTheCamerasTcpPort()
        {
            var videoRequests = new List<string>();
            var video = TcpCamera(Idr, videoRequests);
            var webRequests = new List<string>();
            var web = DevAF4Tests.HttpCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/liveview/GetCameraParameter.cgi", "1," + ((IPEndPoint)video.LocalEndpoint).Port + ",554" },
            }, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Cam1320, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(videoRequests)));
                Assert.IsType<ValidatedMotionStreamProvider>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                video.Stop();
                web.Stop();
            }
            lock (videoRequests) Assert.Equal(new[] { "PLAY /video?ch=0 user=admin password=secret" }, videoRequests);
            lock (webRequests)
                Assert.Equal(new[] { "POST /cgi-bin/checkLogin.cgi", "POST /cgi-bin/liveview/GetCameraParameter.cgi" },
                    webRequests.Take(2).Select(r => string.Join(" ", r.Split(' ').Take(2))));
        }

        // A TCP-interleaved RTP packet: '$', the channel, four bytes, the 16-bit length, the RTP header, the payload.
        private static byte[] Interleaved(ushort seq, uint timestamp, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, 0, 0, 0, 0, (byte)(length >> 8), (byte)length,
                0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                (byte)(timestamp >> 24), (byte)(timestamp >> 16), (byte)(timestamp >> 8), (byte)timestamp, 1, 2, 3, 4 }.Concat(payload).ToArray();
        }

        // The Easyn camera's web server: the livestream GET is answered by its 200 with the session description
        // (video payload type 96 on interleaved channels 0-1), then SPS, PPS and two key frames (each NAL unit behind its
        // start code, as the driver's assembler takes them); any other request by an empty 200.
        private static TcpListener LivestreamCamera(List<string> requests)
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
                                    stream.ReadTimeout = 10000;
                                    var request = new StringBuilder();
                                    while (!request.ToString().EndsWith("interleaved=0-1\r\n") && !(request.ToString().EndsWith("\r\n\r\n") && !request.ToString().Contains("Content-Length")))
                                        request.Append((char)stream.ReadByte());
                                    lock (requests) requests.Add(request.ToString());
                                    if (!request.ToString().Contains("/livestream/"))
                                    {
                                        var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                                        stream.Write(ok, 0, ok.Length);
                                        return;
                                    }
                                    var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n" +
                                        "m=video 96 H264/90000\r\nm=audio 8 G711/8000\r\nhisiinterleaved=0-1;\r\n\r\n");
                                    var sps = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
                                    var pps = new byte[] { 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80 };
                                    var idr = new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
                                    var packets = Interleaved(1, 1000, false, sps).Concat(Interleaved(2, 1000, false, pps))
                                        .Concat(Interleaved(3, 1000, true, idr)).Concat(Interleaved(4, 2000, true, idr)).ToArray();
                                    stream.Write(answer, 0, answer.Length);
                                    stream.Write(packets, 0, packets.Length);
                                    while (stream.ReadByte() >= 0) { }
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

        // Easyn F series with an H.264 main stream: FSeriesStreamer GETs /livestream/11 with the RTSP transport in its
        // body and hands on the key frame of the interleaved RTP that follows the camera's answer.
        [Fact]
        public void EasynFSeriesChannelStreamsTheKeyFrameOfTheTunnelledRtsp()
        {
            var requests = new List<string>();
            var camera = LivestreamCamera(requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = EasynF, Ip = "127.0.0.1:" + port,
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<HttpLivestreamProvider>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            lock (requests)
            {
                var get = requests.Single(r => r.Contains("/livestream/"));
                Assert.StartsWith("GET http://127.0.0.1:" + port + "/livestream/11?action=play&media=video_audio_data HTTP/1.1\r\n", get);
                Assert.EndsWith("\r\n\r\nCseq: 1\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n", get);
            }
        }
    }
}
