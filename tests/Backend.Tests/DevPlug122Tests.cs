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
    // Issues 24, 29-31 (part ganz25, session 25): the Ganz plug-in (006 IpDevicePlugin3.cs) loaded by the server's plug-in
    // host; a ZN-(NH, Y, CS, D100VE) channel's H.264 stream played through H264CameraProvider, which asks the stand-in web
    // camera (127.0.0.1) its RTSP port, the stream that carries H.264 and that stream's RTSP address on /nvc-cgi, then
    // plays the stand-in RTSP camera there through the Ganz RTSP client (RtspStreamProvider8, part http27).
    [Collection("LogFacade.LogManager")]
    public class DevPlug122Tests
    {
        private static readonly Guid Nh = new Guid(IpDevicePlugin3.NhYCsD100veGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The Ganz client (RtspVideoAndAudioClient, part http27) takes the parameter sets from the SDP.
        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";

        private const string Param = "/nvc-cgi/admin/param.fcgi?action=list&group=";

        [Fact]
        public void ServersPluginHostRegistersTheGanzTypesAndAnNhChannelPlaysTheH264StreamsRtspAddress()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Ganz ZN-(NH, Y, CS, D100VE)", registry.DevTypes[Nh].DevTypeBrandName + " " + registry.DevTypes[Nh].DevTypeModelName);
            Assert.Equal("MP-xDN", registry.DevTypes[new Guid(IpDevicePlugin3.MpXdnGuid)].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 }.OrderBy(f => f),
                registry.RtfrReferences[Nh].Keys.OrderBy(f => f));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            // Stream 0 carries MPEG-4, stream 1 H.264: the driver takes stream 1's address.
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { Param + "Network.real.rtspport", "Network.real.rtspport=" + rtspPort + "\r\n" },
                { Param + "VideoCodec.Ch0.St0.standard", "VideoCodec.Ch0.St0.standard=mpeg4\r\n" },
                { Param + "VideoCodec.Ch0.St1.standard", "VideoCodec.Ch0.St1.standard=h264\r\n" },
                { Param + "Server.RTSP.S0.Unicast.RTP1.url", "Server.RTSP.S0.Unicast.RTP1.url=rtsp://127.0.0.1:" + rtspPort + "/h264/media\r\n" }
            }, webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ganz", DevTypeId = Nh, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<H264CameraProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests)
                    Assert.Equal(new[] { "Network.real.rtspport", "VideoCodec.Ch0.St0.standard", "VideoCodec.Ch0.St1.standard", "Server.RTSP.S0.Unicast.RTP1.url" }
                        .Select(g => "GET " + Param + g), webRequests.Take(4));
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/h264/media", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
        // The MP-xDN MJPEG sub-stream (MjpegCameraSubStream, over HTTP) reads the camera's picture size and asks a window
        // of the channel's size centred in it: 1280x720 in 1920x1080 starts at (320,180); the JPEG that comes is a frame.
        [Fact]
        public void MpXdnMjpegSubStreamAsksTheWindowCentredInTheCamerasPicture()
        {
            PluginFactory.GetDeviceRegistry();
            var requests = new List<string>();
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            var open = new List<TcpClient>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = camera.AcceptTcpClient();
                        var stream = client.GetStream();
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)stream.ReadByte());
                        string path = head.ToString().Split(' ')[1];
                        lock (requests) requests.Add(path);
                        string text = path == "/get?imgwidth" ? "imgwidth=1920\r\n" : path == "/get?imgheight" ? "imgheight=1080\r\n" : null;
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: " + (text == null ? "image/jpeg" : "text/plain") + "\r\n\r\n" + text);
                        stream.Write(bytes, 0, bytes.Length);
                        if (text != null)
                        {
                            client.Close();
                            continue;
                        }
                        stream.Write(Jpeg, 0, Jpeg.Length);
                        lock (open) open.Add(client);
                    }
                }
                catch (Exception) { } // the listener was stopped
                finally { lock (open) foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new MjpegCameraSubStream(conParams, new SubStreamParameters(StreamTypes.Main)
            {
                StreamFormat = VideoStreamFormats.MJPEG, VideoResolution = new System.Drawing.Size(1280, 720),
                IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true
            });
            var frames = new List<NewRawFrameEventArgs>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args); };
            try
            {
                driver.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (frames)
                    Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                lock (requests)
                    Assert.Equal(new[] { "/get?imgwidth", "/get?imgheight", "/mjpeg?res=full&x0=320&y0=180&x1=1600&y1=900" }, requests.Take(3));
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                camera.Stop();
            }
        }

        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
    }
}
