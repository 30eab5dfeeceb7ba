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
    // The Siemens CCMS plug-in of 006_MideDor/src, registered by the server's plug-in host: a channel of its type
    // streaming from stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class SiemensPluginTests
    {
        // An MPEG-4 part 2 camera's SDP and one VOP.
        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        // A camera's web server on loopback: one GET a connection, answered with the body answerFor gives.
        private static TcpListener WebCamera(Func<string, string> answerFor, List<string> requests)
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
                            var bytes = new List<byte>();
                            while (!Encoding.ASCII.GetString(bytes.ToArray()).Contains("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0) break;
                                bytes.Add((byte)b);
                            }
                            string text = Encoding.ASCII.GetString(bytes.ToArray());
                            lock (requests) requests.Add(text);
                            string body = answerFor(text);
                            var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\nContent-Length: " +
                                body.Length + "\r\n\r\n" + body);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Siemens CCMS (SiemensCcmsPlugin): an MPEG-4 channel's driver (its own, named nowhere, is AltReadFileStreamProvider, the same steps) reads the camera's RTSP port (RP1) from
        // readfile.cgi on its web port and asks for /livestream on that port.
        [Fact]
        public void SiemensChannelReadsTheRtspPortFromReadfileCgiAndStreamsTheLiveStream()
        {
            var typeId = new Guid("B8CEC2D6-CFEF-4D47-A2BF-24F2A96CAEDF");
            Assert.Equal("Siemens", PluginFactory.GetDeviceRegistry().DevTypes[typeId].DevTypeBrandName);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = WebCamera(request => "var RP1 = \"" + rtspPort + "\";\r\nvar RP2 = \"1\";\r\n", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = typeId, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Mpeg4, IsUsingCamResolutionSetting = true }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<AltReadFileStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                    string.Join("|", webRequests.Concat(rtspRequests)));
                lock (webRequests) Assert.StartsWith("GET /cgi-bin/readfile.cgi?query=RTSP ", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/livestream ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
