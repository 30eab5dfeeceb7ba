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
    // Issues 31, 24 (part devPR4, session 16): the camera plug-ins of 006_MideDor/src's files P-R that came in, loaded by
    // the server's plug-in host, each type's channel streaming from a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class DevPR4Tests
    {
        private static readonly Guid ProfVideoType = new Guid("33B99607-1B8E-4244-86F4-61FB2C3DBFE4");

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

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        // The camera's RTSP server on loopback: answers with the given SDP and, after PLAY, sends the given RTP payloads
        // interleaved on channel 0 (the last one of each round with the marker) every 50 ms until the driver hangs up.
        private static TcpListener RtspCamera(string sdp, byte[][] frame, List<string> requests)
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
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 7;timeout=60\r\n\r\n";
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

        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        private static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // ProfVideoPlugin: the server's plug-in host registers the PV-IPxx type; a channel of it with the H.264 format
        // asks the camera's RTSP port (the channel's port 554) for the path its address gives and hands the camera's
        // H.264 key frame to the server's main stream.
        [Fact]
        public void ProfVideoChannelStreamsTheCamerasH264FromTheAddressesPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("ProfVideo PV-IPxx", registry.DevTypes[ProfVideoType].DevTypeBrandName + " " + registry.DevTypes[ProfVideoType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[ProfVideoType].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = RtspCamera(H264Sdp, new[] { Sps, Pps, Idr }, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = ProfVideoType, Ip = "127.0.0.1/live/ch0", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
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
                    Assert.IsType<PvCamVideoDecoder>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch0 ", requests.First(r => r.StartsWith("DESCRIBE")));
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

        // RtspClientBase12 (with its session state RtspParserBase3): the reply to PLAY is read byte by byte up to the
        // end of its headers, so the camera's interleaved RTP sent right behind it stays in the stream for the receiver;
        // TEARDOWN reads no reply.
        [Fact]
        public void RtspClientBase12ReadsThePlayReplyUpToItsHeadersEndAndLeavesTheRtpBehindIt()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (var camera = listener.AcceptTcpClient())
                    using (var cameraStream = camera.GetStream())
                    using (var stream = client.GetStream())
                    {
                        const string reply = "RTSP/1.0 200 OK\r\nCSeq: 4\r\nSession: 7\r\n\r\n";
                        var bytes = Encoding.ASCII.GetBytes(reply).Concat(Rtp(1, true, Idr)).ToArray();
                        cameraStream.Write(bytes, 0, bytes.Length);

                        var tail = Encoding.ASCII.GetBytes("\r\n\r\n");
                        Assert.Equal(reply, RtspClientBase12.ReadFromStream(stream, tail, 200, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Play));
                        Assert.Equal(0x24, stream.ReadByte()); // the interleaved packet's '$'
                        Assert.Null(RtspClientBase12.ReadFromStream(stream, tail, 200, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Teardown));
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        // RtspStreamSession (the Linksys cameras' RTSP session over TCP, with its SDP parser RtspSdpParser2): on a new
        // connection DESCRIBE, SETUP of the described video track and PLAY on the camera's address and path with the login as Basic
        // authorization; streaming hands on the MPEG-4 configuration the SDP gives (flagged as configuration), then the
        // payloads of the camera's interleaved RTP packets with their marker.
        [Fact]
        public void RtspStreamSessionPlaysTheDescribedVideoTrackAndHandsOnItsConfigurationThenItsPayloads()
        {
            const string config = "000001B001000001B50900000100000001200086C400670C281E0A21";
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
                "a=fmtp:96 profile-level-id=1;config=" + config + "\r\na=control:trackID=1\r\n";
            var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30 };
            var requests = new List<string>();
            var camera = RtspCamera(sdp, new[] { vop }, requests);
            var session = new RtspStreamSession("admin", "secret", MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1",
                ((IPEndPoint)camera.LocalEndpoint).Port, "/img/media.sav", false, false, false);
            var received = new List<Tuple<byte[], bool>>();
            var cancel = new CancellationTokenSource();
            Thread streaming = null;
            try
            {
                Assert.True(session.StartSession());
                streaming = new Thread(() =>
                {
                    try { session.StartStreaming((data, flag) => { lock (received) received.Add(Tuple.Create(data, flag)); }, (data, flag) => { }, cancel.Token); }
                    catch (Exception) { } // the session was stopped under the reader
                }) { IsBackground = true };
                streaming.Start();
                Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.Count > 1; }, 10000));
                lock (received)
                {
                    Assert.True(received[0].Item2);
                    Assert.Equal(Enumerable.Range(0, config.Length / 2).Select(i => Convert.ToByte(config.Substring(i * 2, 2), 16)), received[0].Item1.Take(config.Length / 2));
                    Assert.Equal(vop, received[1].Item1);
                    Assert.True(received[1].Item2);
                }
                lock (requests)
                {
                    Assert.Equal(new[] { "DESCRIBE", "SETUP", "PLAY" }, requests.Select(r => r.Split(' ')[0]));
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1/img/media.sav RTSP/1.0", requests[0]);
                    Assert.StartsWith("SETUP rtsp://127.0.0.1/img/media.sav/trackID=1 RTSP/1.0", requests[1]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), requests[0]);
                }
            }
            finally
            {
                cancel.Cancel();
                session.StopSession();
                camera.Stop();
                if (streaming != null)
                    Assert.True(streaming.Join(10000));
            }
        }

        // RtspResponseParser9 (a reply parser on RtspParserBase3): DESCRIBE's SDP gives the video track, its payload
        // type and its MPEG-4 configuration; the audio track (here G.726 at 32 kbit/s) is read only when sound was asked
        // for, its config naming the codec and its rate.
        [Fact]
        public void RtspResponseParser9ReadsTheVideoTrackAndTheAudioTrackOnlyWhenSoundWasAskedFor()
        {
            string describe = "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/mpeg4/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001\r\n" +
                "a=control:trackID=1\r\nm=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:trackID=2\r\n";
            var withSound = new RtspResponseParser9 { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };
            Assert.True(withSound.ParseDescribe(describe, false));
            Assert.Equal(96, withSound.VideoPayloadType);
            Assert.Equal("trackID=1", withSound.VideoTrackId);
            Assert.Equal(new byte[] { 0, 0, 1, 0xB0, 1 }, withSound.ConfigBytes.Take(5));
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, withSound.StreamType);
            Assert.Equal(97, withSound.AudioPayloadType);
            Assert.Equal("trackID=2", withSound.AudioTrackId);
            Assert.Equal(BitConverter.GetBytes(7).Concat(Encoding.UTF8.GetBytes("G726_24" + "32")), withSound.AudioConfigBlob);

            var videoOnly = new RtspResponseParser9 { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly };
            Assert.True(videoOnly.ParseDescribe(describe, false));
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, videoOnly.StreamType);
            Assert.Null(videoOnly.AudioConfigBlob);
        }
    }
}
