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
    // The Ubiquiti airCam plug-in of 006_MideDor/src (UbiquitiPlugin), registered by the server's plug-in host: a channel
    // of its type against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class UbiquitiPluginTests
    {
        // An H.264 key frame's SPS, PPS and IDR slice in one aggregation packet (STAP-A).
        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // A camera's web server on loopback: one request a connection (its body read whole), answered by answerFor
        // with the status line and headers it gives, then the body.
        internal static TcpListener WebCamera(Func<string, Tuple<string, string>> answerFor, List<string> requests)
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
                            var length = Regex.Match(text, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            for (int i = length.Success ? int.Parse(length.Groups[1].Value) : 0; i > 0 && stream.ReadByte() >= 0; i--) { }
                            lock (requests) requests.Add(text);
                            var answer = answerFor(text);
                            var reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n" + answer.Item1 + "Connection: close\r\nContent-Length: " +
                                answer.Item2.Length + "\r\n\r\n" + answer.Item2);
                            stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Ubiquiti airCam (UbiquitiPlugin): the driver asks the camera's status page for a session cookie, logs in with
        // it, reads the video profiles from the status page and streams the main profile's media path from the RTSP port
        // that profile names.
        [Fact]
        public void UbiquitiChannelStreamsTheMediaPathAndPortOfTheCamerasMainProfile()
        {
            var typeId = new Guid("5D05A5F6-32BA-4DA5-B0C0-0451C4A3843C");
            Assert.Equal("Ubiquiti", PluginFactory.GetDeviceRegistry().DevTypes[typeId].DevTypeBrandName);
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = WebCamera(request =>
                request.StartsWith("POST /login.cgi") ? Tuple.Create("", "ok")
                : !request.Contains("Cookie: AIROS_SESSIONID=s1") ? Tuple.Create("Set-Cookie: AIROS_SESSIONID=s1; path=/\r\n", "{}")
                : Tuple.Create("Content-Type: application/json\r\n",
                    "{\"video\":[{\"path\":\"/live/profile0\",\"port\":" + rtspPort + ",\"width\":1280,\"height\":720}]}"), webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = typeId, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<UbiquitiStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                    string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests)
                {
                    Assert.StartsWith("GET /status.cgi ", webRequests[0]);
                    Assert.StartsWith("POST /login.cgi ", webRequests[1]);
                    Assert.Contains("Cookie: AIROS_SESSIONID=s1", webRequests[1]);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/live/profile0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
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
