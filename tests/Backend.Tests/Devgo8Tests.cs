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
    // Devices 3 (issue 30), part devgo (session 8): the 006 plug-ins of files G to O brought in this round, registered by
    // the server's plug-in host, a channel of each type started as the server starts it against a stand-in camera on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Devgo8Tests
    {
        // A camera's HTTP page on loopback: after the request it sends a JPEG picture (between its SOI and EOI markers)
        // every 50 ms until the driver hangs up.
        private static TcpListener JpegCamera(byte[] jpeg, List<string> requests)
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
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        while (true)
                        {
                            stream.Write(jpeg, 0, jpeg.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The Toshiba IK-WB0X type (MideDor.9.cs, ToshibaPlugin) streams its MJPEG extra stream with MjpegStream5
        // (GenericMJpegStream.cs): GET /GetData.cgi with the channel's resolution, the pictures cut at their markers.
        [Fact]
        public void ToshibaChannelStreamsTheMjpegPicturesOfGetDataCgi()
        {
            var typeId = new Guid("61D0DDC3-8D6C-4dea-BDF0-EFBBD77F543F");
            Assert.Equal("Toshiba", PluginFactory.GetDeviceRegistry().DevTypes[typeId].DevTypeBrandName);
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = JpegCamera(jpeg, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = typeId, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }, UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra)
                    {
                        StreamFormat = VideoStreamFormats.MJPEG, VideoResolution = new System.Drawing.Size(640, 480),
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true
                    }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                try
                {
                    Assert.IsType<MjpegStream5>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamB, frames[0].StreamType);
                        var data = frames[0].Frame.UndecodedRefData;
                        Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests) Assert.StartsWith("GET /GetData.cgi?Resolution=640x480 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
            // A channel of the type started as the server starts its main stream; the first frame's stream and the requests.
        private static List<NewRawFrameEventArgs> Stream(SecChannel chDef, Type driverType, Func<string> requests)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), requests());
                lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // The Y-Cam type (MacroscopPlugin21): a JPEG main stream comes from /stream.jpg on the address's HTTP port
        // (HttpMjpegSubStream), an H.264 one from /live_mpeg4.sdp over RTSP (RtspSubStream.cs, its class renamed
        // LiveMpeg4SdpSubStream beside the built RtspSubStream of another camera).
        [Fact]
        public void YCamChannelStreamsItsJpegMainStreamFromStreamJpg()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = MideDorPartGOTests.MjpegCamera(jpeg, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("361FFC25-8AC2-493c-BB26-45407FA3FB97"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg }
                }, typeof(HttpMjpegSubStream), () => { lock (requests) return string.Join("|", requests); });
                lock (frames)
                {
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /stream.jpg ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void YCamChannelStreamsItsH264MainStreamOverRtsp()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("361FFC25-8AC2-493c-BB26-45407FA3FB97"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                }, typeof(LiveMpeg4SdpSubStream), () => { lock (requests) return string.Join("|", requests); });
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live_mpeg4\.sdp ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
            // RTSP drivers of G-O files brought onto the built RtspFrameProvider (their base's path and port hooks under
        // GetMediaPath/GetTcpPort, their transport lists as its connection order), started as a channel starts them:
        // each asks the camera for its main stream's path on the channel's RTSP port and hands on the H.264 key frame.
        [Theory]
        [InlineData(typeof(MediaVideoRtspFrameProvider), "/media/video1")]
        [InlineData(typeof(MilesightRtspSource), "/")]
        [InlineData(typeof(OptimusRtspStreamProvider), "/ch01/0")]
        [InlineData(typeof(OnvifRtspUnicastConnection), "/rtsp/unicast/DefaultProfile-01")]
        [InlineData(typeof(Mp4FrameProvider), "/video.mp4")]
        public void RtspDriverAsksForItsMainStreamPathAndHandsOnTheKeyFrame(Type driverType, string path)
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            try
            {
                PluginFactory.GetDeviceRegistry();
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret",
                    false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } },
                    null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(driverType, conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + System.Text.RegularExpressions.Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
            // A camera's HTTP page on loopback that answers one request with the body given.
        private static TcpListener HttpPage(string body, List<string> requests)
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
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nContent-Length: " +
                            body.Length + "\r\n\r\n" + body);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // IdsHelper.cs's StreamInfoProvider (its VideoStreamInfo renamed CameraVideoStreamInfo beside 003's built one): the
        // stream ids and formats of the camera's LAPI encoder list; a reply it cannot read gives the three default ids.
        [Theory]
        [InlineData("{\"Response\":{\"Data\":{\"VideoEncoderCfg\":[{\"StreamID\":0,\"VideoStreamCfg\":{\"EncodeFmt\":6}},{\"StreamID\":5,\"VideoStreamCfg\":{\"EncodeFmt\":3}}]}}}", "0,5")]
        [InlineData("not json", "0,1,2")]
        public void StreamInfoProviderReadsTheStreamIdsOfTheCamerasEncoderList(string reply, string ids)
        {
            var requests = new List<string>();
            var camera = HttpPage(reply, requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Assert.Equal(ids, string.Join(",", StreamInfoProvider.GetStreamIds(conParams)));
                lock (requests) Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/VideoEncode ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
            // IpPowerModel.cs (the IP Power 9212 switch of AviosysDevicePlugin): the client sends the password in the
        // switch's cookie, not in HTTP authentication, and tells the model from its /setname.htm page.
        [Fact]
        public void IpPowerClientSendsThePasswordCookieAndTellsTheModel()
        {
            var requests = new List<string>();
            var camera = HttpPage("<html>IP POWER 9212 Deluxe</html>", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Assert.Equal(IpPowerClient.IpPowerDevType.IpPowerV9212, new IpPowerClient(conParams, new CgiWebClient()).GetDeviceType());
                lock (requests)
                {
                    Assert.StartsWith("GET /setname.htm ", requests[0]);
                    Assert.Contains("Cookie: admin=secret; Taifatech=yes", requests[0]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
