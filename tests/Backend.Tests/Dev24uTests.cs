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
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev24u (session 19): SequenceCheckedStream (the D-Link H.264/MPEG-4 stream the
    // D-Link plug-in registers: its packets with a 40-byte sequence-numbered header, read by 003's SingleParser over the
    // HTTP stream) against a stand-in D-Link camera on 127.0.0.1; UdpPacketReceiver (RTP over UDP to a StreamChannel).
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class Dev24uTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x80 };
        private static readonly byte[] Pps = { 0x68, 0xC0 };
        private static readonly byte[] Slice = { 0x65, 0x88, 0x84, 0x21, 0x10 }; // first_mb 0, slice type 7 (I)

        // One camera packet: the signature 0,0,1,245, header length 40 and payload length (big-endian), stream type,
        // sequence number and source id (little-endian), then the header's frame fields, then the payload.
        private static byte[] Packet(uint sequence, byte[] payload)
        {
            var header = new byte[40];
            new byte[] { 0, 0, 1, 245 }.CopyTo(header, 0);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(40)).CopyTo(header, 4);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(payload.Length)).CopyTo(header, 8);
            BitConverter.GetBytes(sequence).CopyTo(header, 16);
            return header.Concat(payload).ToArray();
        }

        // The camera: /config/stream_info.cgi lists one H.264 profile, its path answers with packets (SPS, PPS, slice,
        // sequence numbers counting up) until the client hangs up.
        private static TcpListener Camera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                {
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = stream.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    const string text = "vprofilenum=1\nvprofile1=H.264\nvprofileurl1=video1.sdp\n";
                                    byte[] answer;
                                    if (line == "GET /config/stream_info.cgi HTTP/1.1")
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + text.Length + "\r\nConnection: close\r\n\r\n" + text);
                                    else if (line == "GET /video1.sdp HTTP/1.1")
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n");
                                    else
                                        answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                                    stream.Write(answer, 0, answer.Length);
                                    for (uint sequence = 1; line == "GET /video1.sdp HTTP/1.1"; sequence += 3)
                                    {
                                        var packets = Packet(sequence, Sps).Concat(Packet(sequence + 1, Pps)).Concat(Packet(sequence + 2, Slice)).ToArray();
                                        stream.Write(packets, 0, packets.Length);
                                        Thread.Sleep(20);
                                    }
                                }
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A main H.264 stream of SequenceCheckedStream, as the D-Link plug-in registers it and the camera server starts it:
        // the profile list, then the profile's path, whose packets come out as H.264 key frames.
        [Fact]
        public void SequenceCheckedStreamDeliversTheCamerasPacketsAsFrames()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev24u-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "admin", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("SequenceCheckedStream", true), conParams,
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<object>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (frames)
                {
                    var frame = Assert.IsType<RawH264IFrame>(frames[1]);
                    var data = frame.UndecodedRefData;
                    Assert.Equal(Slice, data.Buffer.Skip(data.Offset + data.Length - Slice.Length).Take(Slice.Length).ToArray());
                }
                lock (requests) Assert.Equal(new[] { "GET /config/stream_info.cgi HTTP/1.1", "GET /video1.sdp HTTP/1.1" }, requests.Take(2).ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }

        private static byte[] Rtp(ushort sequence, bool marker, byte[] payload)
        {
            var packet = new byte[12 + payload.Length];
            packet[0] = 0x80;
            packet[1] = (byte)((marker ? 0x80 : 0) | 96);
            packet[2] = (byte)(sequence >> 8);
            packet[3] = (byte)sequence;
            payload.CopyTo(packet, 12);
            return packet;
        }

        // The channel's datagrams in turn: the first of a frame gets the start code, the next in sequence does not; a
        // gap in the numbering is reported as a null payload.
        private static List<Tuple<byte[], bool>> Receive(params byte[][] datagrams)
        {
            var got = new List<Tuple<byte[], bool>>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var sender = new UdpClient())
            {
                var channel = new CameraStreaming.StreamChannel(0, 1, 96, new byte[] { 0, 0, 0, 1 }, true,
                    (data, marker) => { lock (got) got.Add(Tuple.Create(data, marker)); }, null);
                new UdpPacketReceiver(udp, channel).StartReceiveThread();
                foreach (var datagram in datagrams)
                {
                    int count;
                    lock (got) count = got.Count;
                    sender.Send(datagram, datagram.Length, (IPEndPoint)udp.Client.LocalEndPoint);
                    Assert.True(SpinWait.SpinUntil(() => { lock (got) return got.Count > count; }, 10000));
                }
            }
            return got;
        }

        [Fact]
        public void UdpPacketReceiverPrefixesTheFrameStartOnly()
        {
            var got = Receive(Rtp(7, false, new byte[] { 0x65, 1 }), Rtp(8, true, new byte[] { 2, 3 }));
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 1 }, got[0].Item1);
            Assert.False(got[0].Item2);
            Assert.Equal(new byte[] { 2, 3 }, got[1].Item1);
            Assert.True(got[1].Item2);
        }

        [Fact]
        public void UdpPacketReceiverReportsASequenceGapAsNull()
        {
            var got = Receive(Rtp(7, false, new byte[] { 0x65, 1 }), Rtp(9, true, new byte[] { 2, 3 }));
            Assert.Null(got[1].Item1);
            Assert.True(got[1].Item2);
        }
    }
}
