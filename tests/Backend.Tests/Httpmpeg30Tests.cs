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
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part httpmpeg30, session 30): the MicroDigital AH recorder's reader ChannelRtspSource (first-commit,
    // now in) as the server's plug-in host registers it (NetworkCameraPlugin since part microdigital33); its main stream runs the vendor's
    // RtspKeepAliveSession: a GET_PARAMETER with the credential block before PLAY, the three commands and the final one
    // after it; a stand-in recorder on 127.0.0.1 (port 0) answers them and then streams one JPEG picture over RTP.
    [Collection("LogFacade.LogManager")]
    public class Httpmpeg30Tests
    {
        private static readonly Guid AhSeries = new Guid("BE955966-5557-4F6C-B6D6-6A8A3631E210");

        // One RTSP request: the head up to the blank line, then as many body bytes as its Content-Length says.
        private static byte[] ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !(bytes[bytes.Count - 4] == 13 && bytes[bytes.Count - 3] == 10 && bytes[bytes.Count - 2] == 13 && bytes[bytes.Count - 1] == 10))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            var length = Regex.Match(Encoding.ASCII.GetString(bytes.ToArray()), @"Content-Length: (\d+)");
            for (int left = length.Success ? int.Parse(length.Groups[1].Value) : 0; left > 0; left--)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return bytes.ToArray();
        }

        private static TcpListener AhRecorder(string sdp, byte[] payload, List<byte[]> requests)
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
                        int getParameters = 0;
                        byte[] request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string text = Encoding.ASCII.GetString(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(text, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (text.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (text.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            // The recorder streams once the last of the session's five GET_PARAMETER commands is answered.
                            if (text.StartsWith("GET_PARAMETER") && ++getParameters == 5)
                            {
                                for (ushort seq = 1; ; seq++)
                                {
                                    int length = 12 + payload.Length;
                                    bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, 0x80 | 96, (byte)(seq >> 8), (byte)seq,
                                        0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
                                    stream.Write(bytes, 0, bytes.Length);
                                    Thread.Sleep(50);
                                }
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void AhRecordersMainStreamSendsTheKeepAliveCommandsAndPlaysTheChannel()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
            var picture = new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var requests = new List<byte[]>();
            var recorder = AhRecorder(sdp, picture, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ah", DevTypeId = AhSeries, ChannelNum = 3, Ip = "127.0.0.1", Login = "root", Password = "pass",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Jpeg },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)recorder.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<ChannelRtspSource>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                    string.Join("|", requests.ToArray().Select(r => Encoding.ASCII.GetString(r))));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                recorder.Stop();
            }
            byte[][] sent;
            lock (requests) sent = requests.ToArray();
            var texts = sent.Select(r => Encoding.ASCII.GetString(r)).ToArray();
            // Channel 3 is the recorder's channel 2 (counted from 0), the main stream's path.
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/Live/Channel=2 ", texts.First(t => t.StartsWith("DESCRIBE")));
            Assert.Equal(new[] { "GET_PARAMETER", "PLAY", "GET_PARAMETER", "GET_PARAMETER", "GET_PARAMETER", "GET_PARAMETER" },
                texts.SkipWhile(t => !t.StartsWith("SETUP")).Skip(1).Select(t => t.Split(' ')[0]).ToArray());
            // The first command is the authorisation block: "UMSC", and at its 12th byte the session number (4 bytes)
            // followed by the login.
            var auth = sent[Array.FindIndex(texts, t => t.StartsWith("GET_PARAMETER"))];
            int body = texts.First(t => t.StartsWith("GET_PARAMETER")).IndexOf("\r\n\r\n", StringComparison.Ordinal) + 4;
            Assert.Equal("UMSC", Encoding.ASCII.GetString(auth, body, 4));
            Assert.Equal("root", Encoding.ASCII.GetString(auth, body + 16, 4));
            Assert.Contains("Session: 7", texts.First(t => t.StartsWith("GET_PARAMETER")));
        }
    }
}
