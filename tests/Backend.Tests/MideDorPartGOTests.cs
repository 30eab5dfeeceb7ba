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
    // Devices 3 (issue 30): the 006 plug-ins of files G to O, registered by the server's plug-in host, and their drivers
    // against stand-in cameras on 127.0.0.1, a channel of each type started as the server's channel starts it.
    [Collection("LogFacade.LogManager")]
    public class MideDorPartGOTests
    {
        // An H.264 key frame's SPS, PPS and IDR slice in one aggregation packet (STAP-A).
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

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

        // RTSP: the NESS "Cameras" type (MacroscopPlugin.3.cs, its class renamed NessPlugin beside the built Colin plug-in
        // of that name) asks its camera for /ch00/0 (Ch00Stream, as CamerasPlugin.cs) on the RTSP port for the main stream; the MSB MP736 type
        // (MacroscopPlugin37) gives an H.264 main stream to its MacroscopSubStream driver, the Qihan type (QihanPlugin,
        // issue 31) and the Proto-X type (MacroscopPlugin4.2.cs) to their DefaultSubStream driver, the MBK Light type
        // (MbkLightPlugin) to its StanderLiveStream driver, the XVI type (XviDevicePlugin) to PsiaMpeg4Stream2.
        [Theory]
        [InlineData("5BB19BCD-223B-4AF9-99D6-DF11F8743598", "NESS", typeof(Ch00Stream), "/ch00/0")]
        [InlineData("7FC5BF1D-C768-4B1D-ACD9-2032AB348795", "MSB", typeof(MacroscopSubStream), "/ch0_0.h264")]
        [InlineData("45D6D21E-89DA-4F17-8AD6-18CE0C3DDBD9", "Qihan", typeof(DefaultSubStream), "/tcp_live/ch0_0")]
        [InlineData("4ACEA5C8-E338-4446-8215-74B1046387E3", "Green", typeof(RtspPathStream), "/0")]
        [InlineData("74578FD5-C363-487C-998A-0B4F2F143E01", "Proto-X", typeof(DefaultSubStream), "/tcp_live/ch0_0")]
        [InlineData("05FFCE34-421B-4A4B-82EF-081B2A473BF7", "MBKLight", typeof(StanderLiveStream), "/stander/livestream/0/0")]
        [InlineData("9275CCA3-7E75-484B-AED9-9575F84A6B6F", "XVI", typeof(PsiaMpeg4Stream2), "/mpeg4")]
        public void RtspChannelStreamsTheCamerasMainRtspStream(string type, string brand, Type driverType, string path)
        {
            var typeId = new Guid(type);
            Assert.Equal(brand, PluginFactory.GetDeviceRegistry().DevTypes[typeId].DevTypeBrandName);
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = typeId, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                }, driverType, () => { lock (requests) return string.Join("|", requests); });
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // A camera's MJPEG page on loopback: after the request it sends a JPEG picture as a part of a multipart answer every
        // 50 ms until the driver hangs up.
        internal static TcpListener MjpegCamera(byte[] jpeg, List<string> requests)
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
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=b\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        while (true)
                        {
                            var part = Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n")
                                .Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                            stream.Write(part, 0, part.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // HTTP/MJPEG: the "HTTP (MJPEG) device" type (MacroscopPlugin28) reads the page its channel's address names, and
        // its pictures (content type image/...) come to the server as the main stream's JPEG frames.
        [Fact]
        public void HttpMjpegDeviceChannelStreamsThePicturesOfThePageItsAddressNames()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = MjpegCamera(jpeg, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("47B2C08D-6D65-4302-A882-58D18720701D"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port + "/video/live.mjpg", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                }, typeof(MjpegStream6), () => { lock (requests) return string.Join("|", requests); });
                lock (frames)
                {
                    var data = frames[0].Frame.UndecodedRefData;
                    Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
                lock (requests) Assert.StartsWith("GET /video/live.mjpg ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // RTSP drivers of G-O files whose plug-ins are in other parts' files (CameraDevicePlugin3, ProlinePlugin,
        // MacroscopPlugin37), started on their own as a channel starts them: each asks the camera for its main stream's
        // path on the channel's RTSP port and hands on the H.264 key frame.
        [Theory]
        [InlineData(typeof(GarvolixLiveSubStream), "/GarvoLix/1/1")]
        [InlineData(typeof(LiveSdpSubStream), "/live/0/h264.sdp")]
        [InlineData(typeof(MacroscopSubStream), "/ch0_0.h264")]
        public void RtspDriverAsksForItsMainStreamPathAndHandsOnTheKeyFrame(Type driverType, string path)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-go-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
