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
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class MideDorPartJTests
    {
        // The camera server creates a device's stream from the type its plug-in registers, with the connection and
        // sub-stream parameters.
        private static CameraStreamBase CreateStream(string typeName)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-j-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:80", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(StreamTypes.Main));
        }

        [Fact]
        public void TemperatureMatrixAnalystSendsFiveByFiveGridsOfTemperaturesBetween34And39Degrees()
        {
            var stream = CreateStream("MideDor.TemperatureMatrixAnalyst");
            var grids = new List<TemperatureMeasurementDeviceEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var grid = e.Event as TemperatureMeasurementDeviceEvent;
                if (grid != null)
                    lock (grids) grids.Add(grid);
            };
            try
            {
                stream.StartSessionInternal();
                // One grid each 100 ms.
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (DateTime.UtcNow < deadline)
                {
                    lock (grids)
                        if (grids.Count >= 3)
                            break;
                    Thread.Sleep(50);
                }
            }
            finally
            {
                // The live stop runs on a task of its own: the test ends only when the worker has ended.
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
            }

            lock (grids)
            {
                Assert.True(grids.Count >= 3);
                // Each grid is a new array, so one already sent is never changed by the next.
                Assert.NotSame(grids[0].Temperatures, grids[1].Temperatures);
                foreach (var grid in grids)
                {
                    Assert.Equal(5, grid.Temperatures.GetLength(0));
                    Assert.Equal(5, grid.Temperatures.GetLength(1));
                    foreach (float t in grid.Temperatures)
                        Assert.InRange(t, 34.0f, 38.9f + 0.0001f);
                }
            }
        }
            // Writes value's low `bits` bits, highest first, from bit position `at` (bit 0 is the top bit of bytes[0]).
        private static void PutBits(byte[] bytes, int at, int bits, int value)
        {
            for (int i = 0; i < bits; i++)
                if (((value >> (bits - 1 - i)) & 1) != 0)
                    bytes[(at + i) / 8] |= (byte)(0x80 >> ((at + i) % 8));
        }

        private static void PutMotionRecord(byte[] entries, int at, int kind, int subtype, int flags, int x, int y, int width, int height)
        {
            PutBits(entries, at, 1, kind);
            PutBits(entries, at + 1, 1, subtype);
            PutBits(entries, at + 2, 7, flags);
            PutBits(entries, at + 9, 10, x);
            PutBits(entries, at + 19, 10, y);
            PutBits(entries, at + 29, 10, width);
            PutBits(entries, at + 39, 10, height);
        }

        // The camera's tagged block as the MJPEG stream reader gets it: length, tag, flags, timestamp, the motion
        // entries (4 bytes each) and the data behind them.
        private static byte[] TaggedMotionBlock(int blockLength)
        {
            var buffer = new byte[38];
            buffer[0] = (byte)(blockLength >> 24); buffer[1] = (byte)(blockLength >> 16); buffer[2] = (byte)(blockLength >> 8); buffer[3] = (byte)blockLength;
            Array.Copy(System.Text.Encoding.ASCII.GetBytes("MOTN"), 0, buffer, 4, 4);
            buffer[8] = 0x2A; // upper nibble 2, flag bits 1010
            buffer[13] = 0x01; buffer[14] = 0x02; buffer[15] = 0x03; buffer[16] = 0x04;
            buffer[19] = 4; // four entries: 128 bits, two motion records
            var entries = new byte[16];
            PutMotionRecord(entries, 0, 1, 0, 5, 100, 200, 300, 400);
            PutMotionRecord(entries, 49, 0, 1, 77, 1023, 0, 512, 7);
            Array.Copy(entries, 0, buffer, 20, 16);
            buffer[36] = 0xAB; buffer[37] = 0xCD;
            return buffer;
        }

        [Fact]
        public void TaggedBlockDecodesTheMotionRecordsOfAMotionBlockAndKeepsTheDataBehindThem()
        {
            var block = new MideDor.TaggedBlock(TaggedMotionBlock(34), 0, 38, 2);

            Assert.Equal("MOTN", block.BlockTag);
            Assert.Equal(2, block.UpperNibble);
            Assert.Equal(new byte[] { 1, 0, 1, 0 }, block.FlagBits);
            Assert.Equal(0x01020304u, block.TimeStamp);
            Assert.Equal(2, block.MotionBlocks.Length);
            var first = block.MotionBlocks[0];
            Assert.Equal(new[] { 1, 0, 5, 100, 200, 300, 400 }, new[] { (int)first.Kind, first.Subtype, first.Flags, first.X, first.Y, first.Width, first.Height });
            var second = block.MotionBlocks[1];
            Assert.Equal(new[] { 0, 1, 77, 1023, 0, 512, 7 }, new[] { (int)second.Kind, second.Subtype, second.Flags, second.X, second.Y, second.Width, second.Height });
            Assert.Equal(new byte[] { 0xAB, 0xCD }, block.Data);
        }

        [Fact]
        public void TaggedBlockRejectsABlockLongerThanTheBufferHolds()
        {
            Assert.Throws<ArgumentException>(() => new MideDor.TaggedBlock(TaggedMotionBlock(40), 0, 38, 2));
        }
            [Fact]
        public void KenoDoorPhoneInputOpensTheDoorOnAClosedContactAndReportsEachInputChangeOnce()
        {
            var door = new DoorPhoneController();
            int opened = 0, closed = 0;
            door.DoorOpened += (sender, e) => opened++;
            door.DoorClosed += (sender, e) => closed++;
            var signals = new List<string>();
            var helper = new MideDor.DevCon.KENO.Models.KN_PVN1BR.IO.KN_PVN1BR_InputHelper((index, level) => signals.Add(index + "=" + level), door);

            helper.ProcessAlarmInData("<AlarmIn01 Name=\"door\" Value=\"true\"/>");
            helper.ProcessAlarmInData("<AlarmIn01 Name=\"door\" Value=\"true\"/>");
            // The contact opens again at once: the input goes back to 0, but the door phone keeps the door open (it
            // closes only when the contact is open 30 minutes after the door opened).
            helper.ProcessAlarmInData("<AlarmIn01 Name=\"door\" Value=\"false\"/>");
            // A message without an input is ignored.
            helper.ProcessAlarmInData("<Heartbeat/>");

            Assert.Equal(new[] { "0=1", "0=0" }, signals);
            Assert.Equal(2, opened);
            Assert.Equal(0, closed);
        }
            [Fact]
        public void DelimitedStreamReaderCutsEachJpegBetweenItsMarkersOutOfTheCameraStream()
        {
            var soi = new byte[] { 0xFF, 0xD8 };
            var eoi = new byte[] { 0xFF, 0xD9 };
            var data = new List<byte>();
            data.AddRange(System.Text.Encoding.ASCII.GetBytes("--boundary\r\n\r\n"));
            data.AddRange(soi); data.AddRange(new byte[] { 1, 2, 3 }); data.AddRange(eoi);
            data.AddRange(System.Text.Encoding.ASCII.GetBytes("\r\n--boundary\r\n\r\n"));
            data.AddRange(soi); data.AddRange(new byte[] { 4, 5 }); data.AddRange(eoi);
            data.AddRange(System.Text.Encoding.ASCII.GetBytes("\r\n"));

            var both = new DelimitedStreamReader(new MemoryStream(data.ToArray()), soi, eoi, MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser.IncomingBorder.Both);
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 }, both.ReadSegment());
            Assert.Equal(new byte[] { 0xFF, 0xD8, 4, 5, 0xFF, 0xD9 }, both.ReadSegment());
            // The stream ends without another picture.
            Assert.Null(both.ReadSegment());

            var bodies = new DelimitedStreamReader(new MemoryStream(data.ToArray()), soi, eoi, MideDor.DevCon.MeritLilin.Models.DALTENIA.Basic.Parser.IncomingBorder.NoBorders);
            Assert.Equal(new byte[] { 1, 2, 3 }, bodies.ReadSegment());
            Assert.Equal(new byte[] { 4, 5 }, bodies.ReadSegment());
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

        // The camera's web page on loopback: http.asp names the port of its RTSP server.
        private static TcpListener SpookPortPage(int rtspPort, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var request = ReadRequest(stream);
                            lock (requests) requests.Add(request.Split('\r')[0]);
                            var body = "var old_spook_port = new Number(" + rtspPort + ");\r\n";
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The camera's RTSP server on loopback: after PLAY it sends H.264 key frames (SPS, PPS, IDR) interleaved.
        private static TcpListener RtspCamera(List<string> requests)
        {
            var sps = new byte[] { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            var pps = new byte[] { 0x68, 0xCE, 0x38, 0x80 };
            var idr = new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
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
                            {
                                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
                                answer = head + "Content-Base: rtsp://127.0.0.1:" + port + "/rtsph264sxga/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += 3)
                            {
                                bytes = Rtp(seq, false, sps).Concat(Rtp((ushort)(seq + 1), false, pps)).Concat(Rtp((ushort)(seq + 2), true, idr)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void RtspH264StreamAsksHttpAspForTheRtspPortAndPushesTheCamerasH264KeyFrame()
        {
            var rtspRequests = new List<string>();
            var pageRequests = new List<string>();
            var rtsp = RtspCamera(rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var page = SpookPortPage(rtspPort, pageRequests);
            int httpPort = ((IPEndPoint)page.LocalEndpoint).Port;
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-j-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + httpPort, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(554, false) } }, null, null, null, false, false, false);
            var driver = (CameraStreamBase)Activator.CreateInstance(typeof(MideDor.RtspH264Stream), conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (pageRequests) Assert.StartsWith("GET /http.asp ", pageRequests[0]);
                lock (rtspRequests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/rtsph264sxga ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
            }
            finally
            {
                // The live stop runs on a task of its own: the test ends only when the worker has ended.
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                rtsp.Stop();
                page.Stop();
            }
        }
    }
}
