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
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The IPEYE plug-in (006 MideDor/IpeyePlugin.cs), registered by the server's plug-in host, its channel streaming
    // from a stand-in camera on 127.0.0.1 and its PTZ controller (IpeyePtzCamera) reading the camera's preset list over
    // the TopSee control port.
    [Collection("LogFacade.LogManager")]
    public class IpeyePluginTests
    {
        // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
        private static readonly byte[] Rfc2435Picture = { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };

        private static readonly Guid IpeyeType = new Guid("7201DF65-EE7C-4EC0-ADA6-C0542870B6AB");

        [Fact]
        public void IpeyeChannelStreamsTheCamerasJpegPicturesThroughItsVideoStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("IPEYE", registry.DevTypes[IpeyeType].DevTypeBrandName);
            Assert.Equal("3801P, 3802, 3811", registry.DevTypes[IpeyeType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[IpeyeType].ContainsKey(VideoStreamFormats.MJPEG));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, Rfc2435Picture, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpeyeType, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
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
                    Assert.IsType<MideDor.IpeyeVideoStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The camera's HTTP page names its PTZ port (/cgi-bin/getptzport.cgi); on that port it takes the TopSee
        // messages (signature, big-endian length, XML) and answers the preset-list command with "3^1^2^5^".
        [Fact]
        public void IpeyePtzControllerLogsInOnTheNamedPortAndReadsThePresetList()
        {
            var ptzPort = new TcpListener(IPAddress.Loopback, 0);
            ptzPort.Start();
            var http = new TcpListener(IPAddress.Loopback, 0);
            http.Start();
            var messages = new List<string>();
            new Thread(() =>
            {
                try
                {
                    using (var client = http.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.Read(new byte[4096], 0, 4096);
                        var body = ((IPEndPoint)ptzPort.LocalEndpoint).Port.ToString();
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = ptzPort.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        while (true)
                        {
                            var head = ReadExactly(stream, 8);
                            int length = (head[4] << 24) | (head[5] << 16) | (head[6] << 8) | head[7];
                            var text = Encoding.ASCII.GetString(ReadExactly(stream, length));
                            lock (messages) messages.Add(text);
                            if (text.Contains("<cmd>GetPresetList</cmd>"))
                            {
                                var reply = Encoding.ASCII.GetBytes("3^1^2^5^");
                                stream.Write(new byte[] { 0x58, 0x91, 0x58, 0x51, 0, 0, 0, (byte)reply.Length }, 0, 8);
                                stream.Write(reply, 0, reply.Length);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = IpeyeType, Ip = "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                };
                var cameraService = (CameraService)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var ptz = Assert.IsType<MideDor.IpeyePtzCamera>(cameraService.ArchiveSourceProvider);
                ptz.Reinitialization();
                try
                {
                    Assert.Equal(new[] { "1", "2", "5" }, ptz.GetPresetsNames());
                }
                finally
                {
                    ptz.CleanUp();
                }
                lock (messages)
                {
                    Assert.Contains("Msg_type=\"USER_AUTH_MESSAGE\"", messages[0]);
                    Assert.Contains("Username=\"admin\"", messages[0]);
                }
            }
            finally
            {
                http.Stop();
                ptzPort.Stop();
            }
        }

        private static byte[] ReadExactly(System.IO.Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new System.IO.EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        // As the camera server starts a channel: the plug-in host gives the drivers their memory manager and log, and
        // the channel's RTSP port (554 on the device) is set to the port the stand-in camera listens on.
        internal static CameraStreamBase CreateStream(Type type, int channel, int rtspPort, SubStreamParameters subParams)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "ipeye-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", channel, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } }, null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(type, conParams, subParams);
        }

        internal static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        // A camera's RTSP server on loopback: answers with the given SDP and, after PLAY, sends the given RTP
        // payloads interleaved on channel 0 (the last one of each round with the marker) until the driver hangs up.
        internal static TcpListener RtspCamera(string sdp, byte[][] frame, List<string> requests)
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
                        string request;
                        while ((request = DigitalOutputsControllerTests.ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += (ushort)frame.Length)
                            {
                                bytes = frame.SelectMany((payload, i) => Rtp((ushort)(seq + i), i == frame.Length - 1, payload)).ToArray();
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

        // Starts the driver as the channel does, waits for its first frame and stops it; the test ends only when the
        // driver's worker has ended.
        internal static Gardalor.Frames.RawFrame FirstFrame(CameraStreamBase driver)
        {
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames) return frames[0];
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
            }
        }

        [Fact]
        public void IpeyeVideoStreamAsksForTheMpeg4PathAndCutsThePsiaFooterOffTheKeyFrame()
        {
            // The VOL header comes in the SDP's config; the I-VOP's last packet ends with the 16-byte PSIA footer
            // ("M<+\x1A" and 12 more bytes).
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
            var footer = new byte[] { 0x4D, (byte)'<', (byte)'+', 0x1A, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            var requests = new List<string>();
            var camera = RtspCamera(sdp, new[] { vop.Concat(footer).ToArray() }, requests);
            try
            {
                var driver = CreateStream(typeof(MideDor.IpeyeVideoStream), 1, ((IPEndPoint)camera.LocalEndpoint).Port,
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4 });
                var frame = Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(FirstFrame(driver));

                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
                // The key frame is the header block (sequence, visual object, the SDP's VOL) and the VOP without the footer.
                var data = frame.UndecodedRefData;
                var bytes = new byte[data.Length];
                Buffer.BlockCopy(data.Buffer, data.Offset, bytes, 0, data.Length);
                Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 1, 0, 0, 1, 0xB5, 9, 0, 0, 1, 0x20, 0x00, 0x86, 0xC4 }.Concat(vop), bytes);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void IpeyeMessageHeaderReadsTheBigEndianPayloadLengthBehindItsSignature()
        {
            // Two bytes of a previous packet, then the signature and a payload of 0x0102 = 258 bytes.
            var buffer = new byte[] { 0xEE, 0xEE, 0x58, 0x91, 0x58, 0x51, 0x00, 0x00, 0x01, 0x02, 0x3C };
            var header = new MideDor.IpeyeMessageHeader();

            header.Initialize(buffer, 2);

            Assert.Equal(MideDor.IpeyeMessageHeader.SignatureBytes, header.HeaderId);
            Assert.Equal(8, header.HeaderLength);
            Assert.Equal(258, header.PayloadLength);
            Assert.Equal(266, header.PacketLength);
        }
    }
}
