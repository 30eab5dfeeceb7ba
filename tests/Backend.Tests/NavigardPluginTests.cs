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
    // The NAVIGARD plug-in (CaldabexDevicePlugin) loaded by the server's plug-in host: its 30A0801's stream
    // (FrameStreamProvider over DvripSession) from a stand-in device of that protocol on 127.0.0.1, and its RTSP type's
    // stream from DevicePluginChannelTests' stand-in RTSP camera on the port a stand-in SOAP service gives.
    [Collection("LogFacade.LogManager")]
    public class NavigardPluginTests
    {
    
        private static readonly Guid Navigard = new Guid("F38D2F89-C805-485C-AF24-445992EB3BDE");

        // A packet of the device's protocol: its 20-byte header (0x1ff, session id 0x0B, sequence, command, length).
        private static byte[] Packet(int sequence, ushort command, byte[] body)
        {
            return new byte[] { 0xFF, 1, 0, 0, 0x0B, 0, 0, 0 }.Concat(BitConverter.GetBytes(sequence)).Concat(new byte[] { 0, 0 })
                .Concat(BitConverter.GetBytes(command)).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
        }

        private static void Answer(NetworkStream stream, List<ushort> commands, string reply)
        {
            var header = new byte[20];
            StreamExtensions.ReadFully(stream, header, 0, 20);
            var body = new byte[BitConverter.ToInt32(header, 16)];
            StreamExtensions.ReadFully(stream, body, 0, body.Length);
            lock (commands) commands.Add(BitConverter.ToUInt16(header, 14));
            var answer = Packet(0, 0, Encoding.ASCII.GetBytes(reply));
            stream.Write(answer, 0, answer.Length);
        }

        // The device on loopback: answers the login (session id 0x0B, keep-alive every 20 s), the keep-alive, the media
        // connection's claim and the command connection's start, then sends the frame on the media connection as
        // numbered packets every 50 ms until the driver hangs up.
        internal static TcpListener DvripDevice(byte[] frame, List<ushort> commands)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var main = listener.AcceptTcpClient())
                    using (var mainStream = main.GetStream())
                    {
                        Answer(mainStream, commands, "{ \"Ret\" : 100, \"AliveInterval\" : 20, \"SessionID\" : \"0x0000000B\" }\n");
                        Answer(mainStream, commands, "{ \"Ret\" : 100 }\n");
                        using (var media = listener.AcceptTcpClient())
                        using (var mediaStream = media.GetStream())
                        {
                            Answer(mediaStream, commands, "{ \"Ret\" : 100 }\n");
                            Answer(mainStream, commands, "{ \"Ret\" : 100 }\n");
                            for (int sequence = 1; ; sequence++)
                            {
                                var packet = Packet(sequence, 0, frame);
                                mediaStream.Write(packet, 0, packet.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The 30A0801 (HTTP type) streams over the device's own protocol on port 34567 (mapped to the stand-in's port):
        // login, keep-alive, the media connection's claim and the start, then each I-frame (00 00 01 FC, its 12-byte
        // header with the length) handed on as H.264 when the next one begins.
        [Fact]
        public void NavigardChannelLogsInClaimsTheMediaConnectionAndHandsOnTheKeyFrame()
        {
            Assert.Equal("NAVIGARD", PluginFactory.GetDeviceRegistry().DevTypes[Navigard].DevTypeBrandName);
            var h264 = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            int time = (24 << 26) | (1 << 22) | (1 << 17);
            var frame = new byte[] { 0, 0, 1, 0xFC, 2, 25, 80, 45, (byte)(time >> 24), (byte)(time >> 16), (byte)(time >> 8), (byte)time, 0, 0, 0, (byte)h264.Length }
                .Concat(h264).ToArray();
            var commands = new List<ushort>();
            var device = DvripDevice(frame, commands);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "navigard", DevTypeId = Navigard, Ip = "127.0.0.1", Login = "admin", Password = "",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Mjpeg }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.Primary);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<FrameStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join(",", commands));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (commands) Assert.Equal(new ushort[] { 1000, 1006, 1413, 1410 }, commands.ToArray());
            }
            finally
            {
                device.Stop();
            }
        }

        // The 30A0801's RTSP type (LG_RtspProcessingHandler = the L-series handler VH_RealTimeFrameProviding_dH265)
        // with the camera's profiles in use plays /Master-0?profile=Master-0 on the RTSP port the camera's SOAP service
        // gives (GetRTSPPort).
        [Fact]
        public void NavigardRtspChannelPlaysTheMasterProfileOnThePortTheSoapServiceGives()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n", new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera((line, body) => "<s:Envelope><s:Body><GetRTSPPortResult>" + rtspPort + "</GetRTSPPortResult></s:Body></s:Envelope>", webRequests);
            try
            {
                GallaDorPluginTests.Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "navigard-rtsp", DevTypeId = new Guid("2171D7A3-0885-4771-8E40-D9D6E731BED6"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Mjpeg, IsUsingCamProfileSetting = true }
                }, typeof(VH_RealTimeFrameProviding_dH265), rtspRequests, typeof(Gardalor.Frames.Video.RawMJPEGFrame));
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
            lock (webRequests) Assert.StartsWith("POST /soap ", webRequests[0]);
            lock (rtspRequests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Master-0?profile=Master-0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
