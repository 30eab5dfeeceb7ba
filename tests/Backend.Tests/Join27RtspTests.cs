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
    // Issues 29-31 (part rtsp27, session 27): RTSP driver bases that stood aliased to the built RTSP base, now in as the
    // plug-ins' own, made through the registry as the server's host registers them, against stand-ins on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Join27RtspTests
    {
        // The LTV Pro series' H.264 stream, CameraStreamProvider2, on its own MotionDetectingStreamBase: with the camera's
        // motion detection on, the base starts the recorder's motion areas (action.fcgi get_setup.event.motion) on the
        // HTTP port before the stream plays from the RTSP port get_setup.network.service names.
        [Fact]
        public void ProSeriesStreamAsksTheMotionAreasOnTheHttpPortAndPlaysTheRtspPort()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/action.fcgi?api=get_setup.network.service", "httpport=80\r\nrtspport=" + ((IPEndPoint)rtsp.LocalEndpoint).Port },
                { "/cgi-bin/action.fcgi?api=get_setup.event.motion", "enable=1\r\nsensitivity=50\r\ncount=0\r\n" },
            }, webRequests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", true, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
                IpDevicesCommon.SystemStarted = true;
                var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                Assert.IsType<CameraStreamProvider2>(stream);
                var frames = new List<Gardalor.Frames.RawFrame>();
                stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        lock (frames) lock (webRequests) return frames.Count > 0 && webRequests.Contains("GET /cgi-bin/action.fcgi?api=get_setup.event.motion");
                    }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
        // The Vivotek IP-8332's MPEG-4 stream, Mpeg4RtspStreamProvider, on its own RtspFrameProviderBase3 and Vivotek RTSP
        // client RtspReceiver3: with the camera's motion detection on, the motion areas come in the RTP header extension
        // of profile 21122 on the video channel and are raised, scaled by the stream's resolution, while the video plays.
        [Fact]
        public void Ip8332RaisesTheMotionAreasOfTheVideoPacketsExtension()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001000001B509000001000000012000845D4C28;\r\na=control:trackID=1\r\n";
            // Extension: 4 bytes (content type, length), the 20-byte frame header with one item, then one motion area of
            // kind 1 at x 100, y 0, 200 wide, 100 high.
            var extension = new byte[32];
            extension[3] = 28;
            extension[23] = 1;
            new byte[] { 0xC0, 0x0C, 0x80, 0x01, 0x90, 50, 0 }.CopyTo(extension, 24);
            var rtp = new byte[] { 0x90, 0x80 | 96, 0, 0, 0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44, 0x52, 0x82, 0, 8 }
                .Concat(extension).Concat(new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 }).ToArray();
            var rtspRequests = new List<string>();
            var rtsp = new TcpListener(IPAddress.Loopback, 0);
            rtsp.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = rtsp.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        while (true)
                        {
                            string request = "", line;
                            while ((line = reader.ReadLine()) != null && line.Length > 0)
                                request += line + "\r\n";
                            if (line == null)
                                return;
                            lock (rtspRequests) rtspRequests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = request.StartsWith("DESCRIBE") ? head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp
                                : request.StartsWith("SETUP") ? head + "Session: 7\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n" : head + "Session: 7\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (int seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                rtp[3] = (byte)seq;
                                bytes = new byte[] { 0x24, 0, 0, (byte)rtp.Length }.Concat(rtp).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => path.EndsWith("?network_rtsp_port") ? "network_rtsp_port='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'"
                : path.EndsWith("?videoin_c0_s0_codectype") ? "videoin_c0_s0_codectype='mpeg4'"
                : path.EndsWith("?videoin_c0_s0_resolution") ? "videoin_c0_s0_resolution='640x480'"
                : path.EndsWith("?network_rtsp_s0_accessname") ? "network_rtsp_s0_accessname='live.sdp'" : "", webRequests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "root", "secret", true, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 } });
                IpDevicesCommon.SystemStarted = true;
                var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                Assert.IsType<Mpeg4RtspStreamProvider>(stream);
                var frames = new List<Gardalor.Frames.RawFrame>();
                var motion = new List<System.Windows.Rect[]>();
                stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                stream.EventReceived += (sender, e) =>
                {
                    var detected = e.Event as Gardalor.IpDevices.Events.MotionDetectedDeviceEvent;
                    if (detected != null) lock (motion) motion.Add(detected.Rects);
                };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) lock (motion) return frames.Count > 0 && motion.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (motion) Assert.Equal(new System.Windows.Rect(100 / 640.0, 0, 200 / 640.0, 100 / 480.0), Assert.Single(motion[0]));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0]);
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
