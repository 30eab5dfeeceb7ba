using System;
using System.Collections.Generic;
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
using Xunit;

namespace Backend.Tests
{
    // Issues 24, 29-31 (part uniview24, session 24): the Uniview plug-in (UniviewDeviceRegistrar.cs: UniviewPlugin, its camera
    // registrar and its recorder registrar) loaded by the server's plug-in host; a recorder channel's live stream
    // (NvrMainStreamFrameSource: the first commit's UnicastStream) from DevicePluginChannelTests' RTSP camera (its 554 mapped to the stand-in's port) and a
    // camera channel's LAPI PTZ controller against Dev5moTests' web camera, both on 127.0.0.1, made through the registry.
    [Collection("LogFacade.LogManager")]
    public class DevPlug97Tests
    {
        private static readonly Guid Camera = new Guid("201CF032-843B-45FE-A4B4-CF2A3772A93F");
        private static readonly Guid Recorder = new Guid("28FAB698-8D64-4C58-8B70-D7B21EA2C334");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheUniviewCameraAndRecorder()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Uniview UniviewCam", types[Camera].DevTypeBrandName + " " + types[Camera].DevTypeModelName);
            Assert.Equal(DeviceStorageType.OnDevice, types[Camera].StorageType);
            Assert.Equal("Uniview UniviewNvr", types[Recorder].DevTypeBrandName + " " + types[Recorder].DevTypeModelName);
            Assert.Equal(DeviceStorageType.DVR, types[Recorder].StorageType);
        }

        // The recorder's second channel's main stream asks the recorder's unicast path of that channel and stream 0 and hands
        // on the H.264 key frame under the server's main stream.
        [Fact]
        public void RecorderChannelStreamsItsUnicastLivePath()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "uniview-nvr", DevTypeId = Recorder, ChannelNum = 2, IsMultiChannelServer = true, Ip = "127.0.0.1",
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                Assert.IsType<UnicastStream>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (rtspRequests)
                    Assert.Contains("/unicast/c2/s0/live ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The camera's PTZ is the LAPI controller: a zoom in is PTZ command 772 with the speed, its stop the command one
        // lower, each a JSON body to /LAPI/V1.0/Channel/0/PTZ/PTZCtrl that the camera answers "Succeed".
        [Fact]
        public void CameraZoomsAndStopsThroughTheLapiPtzCommands()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "{\"Response\": {\"ResponseURL\": \"" + path + "\", \"StatusCode\": 0, \"StatusString\": \"Succeed\", \"Data\": \"null\"}}", requests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "uniview", DevTypeId = Camera, ChannelNum = 1, IsPTZ = true, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var ptz = ((ICameraServiceProvider)cameraService).GetPtzController();
                Assert.IsType<MideDor.HttpPtzController2>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(5);
                ptz.Stop();
                lock (requests)
                {
                    Assert.Equal(2, requests.Count(r => r.StartsWith("POST /LAPI/V1.0/Channel/0/PTZ/PTZCtrl ")));
                    Assert.EndsWith("Json={\"PTZCmd\": 772, \"Para1\": 5, \"Para2\": 0, \"Para3\": 0 }", requests[0]);
                    Assert.EndsWith("Json={\"PTZCmd\": 771, \"Para1\": 0, \"Para2\": 0, \"Para3\": 0 }", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
        // The camera's loudspeaker stream is the RTSP back channel: DESCRIBE, SETUP and PLAY carry the ONVIF back-channel
        // header, the SETUP takes interleaved channels 0-1, and a sound frame goes out as one RTP packet on channel 0 with
        // the payload type of the camera's sendonly track.
        [Fact]
        public void CameraSendsSoundOverTheRtspBackChannel()
        {
            var rtspRequests = new List<string>();
            var packet = new byte[0];
            var sent = new ManualResetEventSlim();
            var rtsp = new TcpListener(IPAddress.Loopback, 0);
            rtsp.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = rtsp.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 10000;
                        while (true)
                        {
                            int first = stream.ReadByte();
                            if (first == '$')
                            {
                                var head = new byte[3];
                                for (int read = 0; read < 3;) read += stream.Read(head, read, 3 - read);
                                var body = new byte[head[1] << 8 | head[2]];
                                for (int read = 0; read < body.Length;) read += stream.Read(body, read, body.Length - read);
                                packet = new[] { (byte)'$', head[0] }.Concat(body).ToArray();
                                sent.Set();
                                continue;
                            }
                            var text = new StringBuilder().Append((char)first);
                            while (!text.ToString().EndsWith("\r\n\r\n")) text.Append((char)stream.ReadByte());
                            var request = text.ToString();
                            lock (rtspRequests) rtspRequests.Add(request);
                            var reply = "RTSP/1.0 200 OK\r\nCSeq: " + System.Text.RegularExpressions.Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            if (request.StartsWith("OPTIONS"))
                                reply += "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n";
                            else if (request.StartsWith("DESCRIBE"))
                            {
                                var sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=audio 0 RTP/AVP 0\r\na=control:trackID=3\r\n" +
                                    "a=rtpmap:0 PCMU/8000\r\na=sendonly\r\n";
                                reply += "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                reply += "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 12345678\r\n\r\n";
                            else
                                reply += "Session: 12345678\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the stream hung up
            }) { IsBackground = true }.Start();
            var webRequests = new List<string>();
            var camera = Dev5moTests.HttpCamera(path => "", webRequests);
            var cameraService = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "uniview", DevTypeId = Camera, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            IpDevicesCommon.SystemStarted = true;
            try
            {
                cameraService.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("abc"))));
                Assert.True(sent.Wait(10000), string.Join("|", rtspRequests));
                Assert.IsType<MideDor.RtspSoundStream>(cameraService.GetStream(ChannelStreamTypes.AudioDirect));
                lock (rtspRequests)
                {
                    Assert.All(rtspRequests.Where(r => !r.StartsWith("OPTIONS") && !r.StartsWith("SETUP")), r => Assert.Contains("\r\nRequire: www.onvif.org/ver20/backchannel", r));
                    Assert.Contains("/media/video1", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n", rtspRequests.First(r => r.StartsWith("SETUP")));
                }
                Assert.Equal(new byte[] { (byte)'$', 0 }, packet.Take(2));
                Assert.Equal(0, packet[3] & 0x7F);
                Assert.Equal("abc", Encoding.ASCII.GetString(packet, packet.Length - 3, 3));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, cameraService.GetStream(ChannelStreamTypes.AudioDirect));
                rtsp.Stop();
                camera.Stop();
            }
        }
    }
}
