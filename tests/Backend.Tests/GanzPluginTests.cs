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
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Ganz plug-in (006 IpDevicePlugin3.cs) loaded by the server's plug-in host, its types registered and channels
    // of them made through the registry as the server makes them: each RTSP driver asks a stand-in web camera
    // (127.0.0.1) its RTSP port (the ZN-(NH, Y, CS, D100VE) also the stream that carries its format and that stream's
    // RTSP address on /nvc-cgi), then plays a stand-in RTSP camera there through the Ganz RTSP client layer
    // (GanzRtspTcpSession.cs = GanzRtspTcpSession and its clients, RtspStreamProvider8). The MJPEG drivers (MjpegStream,
    // MjpegCameraSubStream) are made as their plug-ins make them and read a stand-in camera on 127.0.0.1 over HTTP.
    [Collection("LogFacade.LogManager")]
    public class GanzPluginTests
    {
        private const string Service = "/cgi-bin/action.fcgi?gnz_api=get_setup.network.service";

        private static string Sdp(string media, string fmtp)
        {
            return "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 " + media + "/90000\r\na=fmtp:96 " + fmtp + "\r\na=control:trackID=1\r\n";
        }

        // Plays the channel's main stream and hands back the first frame and the RTSP requests.
        private static object FirstFrame(string devType, VideoStreamFormats format, string sdp, byte[] payload,
            Func<int, Dictionary<string, string>> pages, Type driverType, List<string> rtspRequests)
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, payload, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(pages(((IPEndPoint)rtsp.LocalEndpoint).Port), webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ganz", DevTypeId = new Guid(devType), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType(driverType, driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                        return frames[0].Frame;
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // Cxm H.264: CxmFormat3Driver on ExtPanasonicHTTPStreamChannel reads the RTSP port off the camera's network
        // service page and plays /gnz_media/main through RtspProcHTTPChannel, the SDP's parameter sets first.
        [Fact]
        public void CxmH264ChannelPlaysTheMainMediaOnTheRtspPortTheCameraGives()
        {
            var requests = new List<string>();
            var frame = FirstFrame(IpDevicePlugin3.CxmGuid, VideoStreamFormats.H264,
                Sdp("H264", "packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA=="),
                new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 },
                port => new Dictionary<string, string> { { Service, "rtspport=" + port + "\r\n" } },
                typeof(CxmFormat3Driver), requests);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame);
            lock (requests)
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/gnz_media/main RTSP/1\.0\r\n(.*\r\n)*Authorization: Basic YWRtaW46c2VjcmV0\r\n",
                    requests.First());
        }

        // Cxm MJPEG: GnzStreamProvider on GnzBaseProvider plays /gnz_media/second only when the camera's stream 1 is
        // MJPEG, through RtspProcHTTPSingleStreamChannel; the JPEG in the RTP payload is the frame.
        [Fact]
        public void CxmMjpegChannelPlaysTheSecondMediaThroughTheSingleStreamChannel()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 };
            var frame = FirstFrame(IpDevicePlugin3.CxmGuid, VideoStreamFormats.MJPEG, Sdp("JPEG", "x=1"), jpeg,
                port => new Dictionary<string, string>
                {
                    { "/cgi-bin/action.fcgi?gnz_api=get_setup.video.codec", "codec1=mjpeg\r\n" },
                    { Service, "rtspport=" + port + "\r\n" }
                },
                typeof(GnzStreamProvider), requests);
            var bytes = Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame).UndecodedRefData;
            Assert.Equal(jpeg, bytes.Buffer.Skip(bytes.Offset).Take(bytes.Length));
            lock (requests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:", requests.First());
            lock (requests)
                Assert.Contains("/gnz_media/second RTSP/1.0", requests.First());
        }

        // ZN-NH MPEG-4: Mpeg4CameraProvider on RtspAudioFrameProvider plays the path the camera's param.fcgi gives
        // through RtspConfiguredVideoClient; the SDP's config (VOS, VO, VOL) opens the stream, the VOP is an I frame.
        [Fact]
        public void NhMpeg4ChannelPlaysTheCamerasStreamWithTheSdpsConfiguration()
        {
            const string param = "/nvc-cgi/admin/param.fcgi?action=list&group=";
            var requests = new List<string>();
            var frame = FirstFrame(IpDevicePlugin3.NhYCsD100veGuid, VideoStreamFormats.MPEG4,
                Sdp("MP4V-ES", "profile-level-id=1;config=000001B001000001B509000001200086C4"),
                new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 },
                port => new Dictionary<string, string>
                {
                    { param + "Network.real.rtspport", "Network.real.rtspport=" + port + "\r\n" },
                    { param + "VideoCodec.Ch0.St0.standard", "VideoCodec.Ch0.St0.standard=mpeg4\r\n" },
                    { param + "VideoCodec.Ch0.St1.standard", "VideoCodec.Ch0.St1.standard=h264\r\n" },
                    { param + "Server.RTSP.S0.Unicast.RTP0.url", "Server.RTSP.S0.Unicast.RTP0.url=rtsp://127.0.0.1:" + port + "/mpeg4/media\r\n" }
                },
                typeof(Mpeg4CameraProvider), requests);
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frame);
            lock (requests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:", requests.First());
            lock (requests)
                Assert.Contains("/mpeg4/media RTSP/1.0", requests.First());
        }

        // ZN-PT304L MPEG-4: CgiCameraStream reads the RTSP port and access name off the camera's getparam.cgi page, here
        // one of over 8 KB, and plays /<access name>.
        [Fact]
        public void Pt304Mpeg4ChannelPlaysTheAccessNameOfAParameterPageLongerThanEightKilobytes()
        {
            var requests = new List<string>();
            var frame = FirstFrame(IpDevicePlugin3.Pt304lYh305Guid, VideoStreamFormats.MPEG4,
                Sdp("MP4V-ES", "profile-level-id=1;config=000001B001000001B509000001200086C4"),
                new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 },
                port => new Dictionary<string, string>
                {
                    { "/cgi-bin/admin/getparam.cgi", "network.accessname=live.sdp\r\nnetwork.rtspport=" + port + "\r\n" +
                        string.Concat(Enumerable.Range(0, 400).Select(i => "system.info.param" + i + "=value\r\n")) }
                },
                typeof(CgiCameraStream), requests);
            Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frame);
            lock (requests)
                Assert.Contains("/live.sdp RTSP/1.0", requests.First());
        }

        // MjpegStream (the MJPEG of IpDevicePlugin3's cameras, on MjpegStreamBase2): the stream whose codec is MJPEG
        // looked up in the camera's parameters, its access name read as the path, the pictures cut by Content-Length.
        [Fact]
        public void MjpegStreamTakesThePathOfTheCamerasMjpegStream()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var multipart = new List<byte>();
            for (int i = 0; i < 3; i++)
            {
                multipart.AddRange(Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n"));
                multipart.AddRange(jpeg);
                multipart.AddRange(Encoding.ASCII.GetBytes("\r\n"));
            }
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/admin/getparam.cgi")
                ? Encoding.ASCII.GetBytes("videoin_c0_s0_codectype='h264'\r\nvideoin_c0_s1_codectype='mjpeg'\r\nnetwork_http_s0_accessname='video.h264'\r\nnetwork_http_s1_accessname='video2.mjpg'\r\n")
                : multipart.ToArray(), requests);
            var stream = new MjpegStream(DeviceStreamsTests.CameraWithPorts(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                lock (requests) Assert.StartsWith("GET /video2.mjpg ", requests[1]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }

        // The ZN-NH's MJPEG (MjpegCameraProvider2): two cameras carrying MJPEG on different streams, each opened once; a
        // camera's frame rate then goes to the stream that carries its own MJPEG, not to the last opened camera's.
        [Fact]
        public void NhMjpegFrameRateGoesToTheStreamThatCarriesThatCamerasMjpeg()
        {
            const string param = "/nvc-cgi/admin/param.fcgi?action=list&group=";
            var first = new List<string>();
            var second = new List<string>();
            var cameraOnSecondStream = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { param + "VideoCodec.Ch0.St0.standard", "VideoCodec.Ch0.St0.standard=h264\r\n" },
                { param + "VideoCodec.Ch0.St1.standard", "VideoCodec.Ch0.St1.standard=mjpeg\r\n" }
            }, first);
            var cameraOnFirstStream = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { param + "VideoCodec.Ch0.St0.standard", "VideoCodec.Ch0.St0.standard=mjpeg\r\n" },
                { param + "VideoCodec.Ch0.St1.standard", "VideoCodec.Ch0.St1.standard=h264\r\n" }
            }, second);
            try
            {
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = VideoStreamFormats.MJPEG, LiveFrameRate = 5, IsUsingCamResolutionSetting = true, IsUsingCamFrameRateSetting = false
                };
                var conParams = DeviceStreamsTests.CameraWithPorts(cameraOnSecondStream);
                foreach (var camera in new[] { Tuple.Create(conParams, first), Tuple.Create(DeviceStreamsTests.CameraWithPorts(cameraOnFirstStream), second) })
                {
                    var driver = new MjpegCameraProvider2(camera.Item1, subParams);
                    driver.StartSessionInternal();
                    try
                    {
                        Assert.True(SpinWait.SpinUntil(() => { lock (camera.Item2) return camera.Item2.Contains("POST /nvc-cgi/viewer/avstream.cgi"); }, 10000));
                    }
                    finally
                    {
                        LiveStreamStop.Await(driver.StopSessionInternal, driver);
                    }
                }
                MjpegCameraProvider2.SetCameraSettings(conParams, subParams);
                lock (first)
                    Assert.Equal("GET /nvc-cgi/admin/param.fcgi?action=update&group=VideoCodec.Ch0.St1.mjpeg&maxfps=5", first.Last());
            }
            finally
            {
                cameraOnSecondStream.Stop();
                cameraOnFirstStream.Stop();
            }
        }

        private static readonly Guid Nh = new Guid(IpDevicePlugin3.NhYCsD100veGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The Ganz client (RtspVideoAndAudioClient) takes the parameter sets from the SDP.
        private const string NhH264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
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
            var rtsp = DevicePluginChannelTests.RtspCamera(NhH264Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            // Stream 0 carries MPEG-4, stream 1 H.264: the driver takes stream 1's address.
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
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

        // The MP-(xA, 3DN-2) type offers stream settings: applying them is accepted, its MJPEG stream asking for them itself.
        [Fact]
        public void Mp3dn2SettingsAreAccepted()
        {
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:80", 1, new Guid(IpDevicePlugin3.Mp3dn2Guid), false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var subParams = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG, VideoResolution = new System.Drawing.Size(1280, 720) };
            Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[new Guid(IpDevicePlugin3.Mp3dn2Guid)].SetDeviceParameters(conParams, subParams));
        }

        // The MP-xDN H.264 sub-stream (H264CameraSubStream, over HTTP) reads the camera's picture size before its first
        // connection and asks that connection for the window of the channel's size centred in the picture.
        [Fact]
        public void MpXdnH264SubStreamAsksTheWindowCentredInTheCamerasPictureOnItsFirstConnection()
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
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: " + (text == null ? "application/octet-stream" : "text/plain") + "\r\n\r\n" + text);
                        stream.Write(bytes, 0, bytes.Length);
                        if (text != null)
                        {
                            client.Close();
                            continue;
                        }
                        lock (open) open.Add(client);
                    }
                }
                catch (Exception) { } // the listener was stopped
                finally { lock (open) foreach (var c in open) c.Close(); }
            }) { IsBackground = true }.Start();
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var driver = new H264CameraSubStream(conParams, new SubStreamParameters(StreamTypes.Main)
            {
                StreamFormat = VideoStreamFormats.H264, VideoResolution = new System.Drawing.Size(1280, 720),
                IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true
            });
            try
            {
                driver.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 2; }, 15000), string.Join("|", requests.ToArray()));
                lock (requests)
                    Assert.Equal(new[] { "/get?imgwidth", "/get?imgheight", "/h264stream?res=full&x0=320&y0=180&x1=1600&y1=900" }, requests.Take(3));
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
