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
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the RTSP client logs through the host's log manager
    public class RtspProviderTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        private static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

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

        [Fact]
        public void PsiaH264DriverOpensItsRtspPathOnTheCameraAndPushesTheH264KeyFrame()
        {
            // As the camera server starts: the plug-in host gives the streams their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "rtspprov-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                            {
                                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
                                answer = head + "Content-Base: rtsp://127.0.0.1:" + port + "/PSIA/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            // After PLAY the camera streams key frames (SPS, PPS, IDR) until the driver hangs up.
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += 3)
                            {
                                bytes = Rtp(seq, false, Sps).Concat(Rtp((ushort)(seq + 1), false, Pps)).Concat(Rtp((ushort)(seq + 2), true, Idr)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver closed the connection or the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();

            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(554, false) } }, null, null, null, false, false, false);
            var driver = new PsiaH264Stream(conParams, new SubStreamParameters(Gardalor.StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (requests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/PSIA/Streaming/channels/2?videoCodecType=H.264 ", requests.First(r => r.StartsWith("DESCRIBE")));
                lock (frames) Assert.IsType<RawH264IFrame>(frames[0]);
            }
            finally
            {
                // The live stop runs on a task of its own: the test ends only when the worker has ended, or the
                // runner's domain unload waits on that task for good.
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                listener.Stop();
            }
        }

        [Fact]
        public void RtspClientBase2SessionOverTcpSetsUpThePlayAndHandsOnTheParameterSetsAndTheKeyFrame()
        {
            // An RtspClientBase2 client (RtspSessionPrimary on TcpRtspClient2, H264SdpParser) against a stand-in camera:
            // DESCRIBE (SDP with the parameter sets), SETUP (interleaved 0-1), PLAY, then one interleaved RTP packet.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 9\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                            {
                                string sdp = "v=0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets="
                                    + Convert.ToBase64String(Sps) + "," + Convert.ToBase64String(Pps) + "\r\na=control:trackID=1\r\n";
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 9;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            if (request.StartsWith("PLAY"))
                                bytes = bytes.Concat(Rtp(1, true, Idr)).ToArray();
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the client closed the connection
            });
            camera.IsBackground = true;
            camera.Start();

            var rtsp = new RtspSessionPrimary("", "", MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/live", false, false, false, false, false, false);
            var frames = new List<byte[]>();
            var cancel = new CancellationTokenSource();
            Thread reader = null;
            try
            {
                Assert.True(rtsp.StartSession());
                reader = new Thread(() =>
                {
                    try { rtsp.StartStreaming((data, flag) => { lock (frames) frames.Add(data); }, null, null, cancel.Token); }
                    catch (Exception) { } // the session was stopped under the blocking read
                }) { IsBackground = true };
                reader.Start();
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 3; }, 10000));
                lock (requests) Assert.StartsWith("SETUP rtsp://127.0.0.1/live", requests.First(r => r.StartsWith("SETUP")));
                var startCode = new byte[] { 0, 0, 0, 1 };
                lock (frames)
                {
                    Assert.Equal(startCode.Concat(Sps), frames[0]);
                    Assert.Equal(startCode.Concat(Pps), frames[1]);
                    Assert.Equal(startCode.Concat(Idr), frames[2]);
                }
            }
            finally
            {
                cancel.Cancel();
                rtsp.StopSession();
                reader?.Join(5000);
                listener.Stop();
            }
        }
    }
}
