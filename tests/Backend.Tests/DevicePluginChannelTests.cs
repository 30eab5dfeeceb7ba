using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part r10: a 006 device plug-in built into the server's library (the Colin CL-xxxx type of MacroscopPlugin.2.cs)
    // registers its device type when the server's plug-in host loads, and a channel of that type streams from a
    // camera through 006's driver as the server's RealTimeChannelManager wires a channel.
    [Collection("LogFacade.LogManager")] // the plug-in and its driver log through the host's camera log manager
    public class DevicePluginChannelTests
    {
        private static readonly Guid ColinDeviceType = new Guid("C33DF6E7-DA65-4BAD-A6A8-5A433DB952DF");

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

        // A camera's RTSP server on loopback: answers with the SDP and, after PLAY, sends the payload interleaved on
        // channel 0 (with the marker) every 50 ms until the driver hangs up.
        internal static TcpListener RtspCamera(string sdp, byte[] payload, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // A connection whose first request is no RTSP one (another test's HTTP client, late, on a port the
                    // system gave out again) is not the driver's: it is closed and the next one taken.
                    for (bool served = false; !served; )
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null && (served || request.Split('\n')[0].Contains(" RTSP/")))
                        {
                            served = true;
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                int length = 12 + payload.Length;
                                bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, 0x80 | 96, (byte)(seq >> 8), (byte)seq,
                                    0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServersPluginHostRegistersTheColinTypeAndItsChannelStreamsTheCamerasMpeg4IntoTheArchiveQueue()
        {
            // The server's plug-in host (ServerHost.Construct makes it) loads the plug-ins built into the library.
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.True(registry.DevTypes.ContainsKey(ColinDeviceType));
            Assert.Equal("Colin", registry.DevTypes[ColinDeviceType].DevTypeBrandName);
            Assert.Equal("CL-xxxx", registry.DevTypes[ColinDeviceType].DevTypeModelName);
            // The plug-in's main and extra slots, answered also as the server's channel streams A and B (part videocaps31).
            Assert.Equal(ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SubStreamA | ChannelStreamTypes.SubStreamB,
                registry.RtfrReferences[ColinDeviceType][VideoStreamFormats.MPEG4].Capabilities.SupportedStreamTypes);
            Assert.Equal(554, Assert.Single(registry.DevTypes[ColinDeviceType].ExternalNetworkPortDescriptors).PortKey);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
            var requests = new List<string>();
            var camera = RtspCamera(sdp, vop, requests);
            try
            {
                // The channel's settings keep the camera's RTSP port (key 554) as set for the channel.
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = ColinDeviceType, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    ArchiveEnabled = true, ArchiveStreamType = StreamTypes.MainStream,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };

                // The server's start (ServerHost.InitializeServices) lets the camera streams connect once it has started.
                IpDevicesCommon.SystemStarted = true;
                // As RealTimeChannelManager.InitOneChannel and StartRtChannel wire the channel (with no licence key the
                // running server adds no channel, so the test wires it as they do).
                var analyser = ChannelAnalyser.CreateAnalyser(chDef, null, null, null, null, false, null, null, null, null);
                var cameraService = registry.ConstructCameraService(chDef);
                var rawFrames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (rawFrames) rawFrames.Add(args); };
                var channel = new RealTimeCameraChannel(true, true) { ChannelId = chDef.Id, CameraService = cameraService, ChDef = chDef };
                channel.DisableAutoStart(ChannelStreamTypes.SubStreamA);
                var streams = analyser.GetChannelStreams();
                channel.AttachFrameQueue(ChannelStreamTypes.SubStreamA, streams.GetMainArchiveQueueId(), streams.MainArchVideoFrameQueue);
                analyser.StartAllProcessing();
                channel.EnableAutoStart(ChannelStreamTypes.SubStreamA);

                // The server's main stream (SubStreamA) runs the plug-in's driver for the main stream (Primary).
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<PsiaMpeg4Stream2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => analyser.ArchivedFrameCount > 0, 10000));
                    lock (rawFrames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, rawFrames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(rawFrames[0].Frame);
                    }
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(channel.Dispose, driver);
                    analyser.Dispose();
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The devices part: the Sigrand IPcam type (006 XiDevicePlugin), registered by the server's plug-in host, gives
        // each of its three formats its PSIA driver; a channel of the type set to MPEG-4 streams the camera's key frame
        // to the server under its main stream.
        [Fact]
        public void SigrandChannelStreamsTheCamerasMpeg4ThroughThePsiaDriverOfItsFormat()
        {
            var sigrand = new Guid("6358A4FD-9B1B-49D8-9BCE-E45FCE3E4D0F");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("IPcam-1,2/DM368/MT9M034/(D,E)", registry.DevTypes[sigrand].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4, VideoStreamFormats.H264 },
                registry.RtfrReferences[sigrand].Keys.OrderBy(f => f).ToArray());

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = RtspCamera(sdp, new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 }, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = sigrand, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<PsiaMpeg4Stream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.Contains("/PSIA/Streaming/channels/1?videoCodecType=MPEG4 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The Colin type gives a driver only to an MPEG-4 stream: a channel whose main stream is H.264 gets a camera
        // service on which the server's main stream starts nothing.
        [Fact]
        public void ColinChannelOfAnotherFormatStartsNoDriver()
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = ColinDeviceType, Ip = "127.0.0.1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);

            Assert.Null(((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary));
            cameraService.Release();
        }

        // The ports saved for a channel go with it through the configuration store's files (CycledFileKeeper writes
        // the configuration with BinarySerializer) and read back.
        [Fact]
        public void ChannelsSavedPortsReadBackFromTheStoredConfiguration()
        {
            var config = new CommonConfig("system");
            var channel = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = ColinDeviceType, Ip = "127.0.0.1",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(8554, true) } }
            };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);

            var read = BinarySerializer.Deserialize<CommonConfig>(BinarySerializer.Serialize(config));

            var port = read.ChannelsConfig.GetChannel(channel.Id).ExtractConnectionParameters().ExternalNetworkPortStorage[554];
            Assert.Equal(8554, port.PortValue);
            Assert.True(port.IsExternallyDefined);
        }
    }
}
