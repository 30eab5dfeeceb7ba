using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Rtsp.Requests;
using Gardalor.ClientServer.Rtsp.Utils;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.Network.WebSockets;
using Xunit;

namespace Backend.Tests
{
    // The server's RTSP side, on its classes without a running server: an RTSP URL checked against the channels and
    // the user's rights, a client's request line classified and parsed, the credentials read from its Authorization
    // header, and the frames packed into RTP packets (JPEG as RFC 2435 says, H.264 with FU-A fragments).
    public class RtspServerTests
    {
        // A 32x16 picture as GDI+ encodes it (baseline, 4:2:0, the standard Huffman tables).
        const string Jpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAAgGBgcGBQgHBwcJCQgKDBQNDAsLDBkSEw8UHRofHh0aHBwgJC4nICIsIxwcKDcpLDAxNDQ0Hyc5PTgyPC4zNDL/2wBDAQkJCQwLDBgNDRgyIRwhMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjIyMjL/wAARCAAQACADASIAAhEBAxEB/8QAHwAAAQUBAQEBAQEAAAAAAAAAAAECAwQFBgcICQoL/8QAtRAAAgEDAwIEAwUFBAQAAAF9AQIDAAQRBRIhMUEGE1FhByJxFDKBkaEII0KxwRVS0fAkM2JyggkKFhcYGRolJicoKSo0NTY3ODk6Q0RFRkdISUpTVFVWV1hZWmNkZWZnaGlqc3R1dnd4eXqDhIWGh4iJipKTlJWWl5iZmqKjpKWmp6ipqrKztLW2t7i5usLDxMXGx8jJytLT1NXW19jZ2uHi4+Tl5ufo6erx8vP09fb3+Pn6/8QAHwEAAwEBAQEBAQEBAQAAAAAAAAECAwQFBgcICQoL/8QAtREAAgECBAQDBAcFBAQAAQJ3AAECAxEEBSExBhJBUQdhcRMiMoEIFEKRobHBCSMzUvAVYnLRChYkNOEl8RcYGRomJygpKjU2Nzg5OkNERUZHSElKU1RVVldYWVpjZGVmZ2hpanN0dXZ3eHl6goOEhYaHiImKkpOUlZaXmJmaoqOkpaanqKmqsrO0tba3uLm6wsPExcbHyMnK0tPU1dbX2Nna4uPk5ebn6Onq8vP09fb3+Pn6/9oADAMBAAIRAxEAPwDyy20Hp8lbFtoPT5K7i20Hp8lbFtoPT5K5KWLPIwGe7anDW2g9PkrYttB6fJXc22g9PkrXttB6fJXoUsWfZ4DPdtT/2Q==";

        [Fact]
        public void AnRtspUrlIsCheckedAgainstTheChannelsAndTheUsersRights()
        {
            var config = new CommonConfig();
            var channel = new SecChannel { Name = "cam" };
            var disabled = new SecChannel { Name = "off", IsDisabled = true };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, disabled);
            var guards = new UserGroup { Name = "Guards" };
            config.AddUserGroup(guards);
            config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = guards });
            var bindings = new ChannelBindings();
            bindings.ForbidRealTimeForGroup(guards);
            config.ChannelsBindings[channel.Id] = bindings;
            var holder = new CommonConfigHolder(config);
            var access = new RtspServerConfigsProvider(true, new Authorizator(holder), new ChannelsConfigReader(holder));
            Func<string, string> url = query => "rtsp://127.0.0.1:554/rtsp?" + query + "&login=guard&password=" + MD5Helper.MD5Hash("pass");

            RtspSourceParams source;
            Assert.True(RtspRequestValidator.TryParseQuery(url("channelnum=0&Mode=archive&starttime=01.02.2026%209:05:00&speed=2"), access, out source));
            Assert.Equal(channel.Id, RtspRequestValidator.FindChannel(source, access).Id);
            Assert.Equal(new DateTime(2026, 2, 1, 9, 5, 0, DateTimeKind.Utc), source.StartTime);
            Assert.True(source.IsArchiveMode && source.Speed == 2);

            // Guards may not watch the channel live; a disabled channel is refused to anyone; a wrong password throws.
            Assert.False(RtspRequestValidator.TryParseQuery(url("channelid=" + channel.Id), access, out source));
            Assert.False(RtspRequestValidator.TryParseQuery(url("channelid=" + disabled.Id), access, out source));
            Assert.Throws<RtspAuthorizationException>(() => RtspRequestValidator.TryParseQuery(
                "rtsp://127.0.0.1:554/rtsp?channelid=" + channel.Id + "&mode=archive&login=guard&password=guess", access, out source));
        }

        [Fact]
        public void AJpegPictureIsPackedAsRfc2435Says()
        {
            var jpeg = Convert.FromBase64String(Jpeg);
            var memory = new BytesMemoryManager(1024 * 1024, 4096);
            ushort sequence = 7;
            List<byte[]> payloads;
            List<RtpPacket> packets;
            using (var bytes = memory.CreateReferencedBytesFrom(jpeg))
            using (var packed = MjpegPacketizer.Packetize(memory, bytes, ref sequence, 90000u, 255u, 255, 150))
            {
                packets = packed.ToList();
                payloads = packets.Select(p => p.Payload.Buffer.Skip(p.Payload.Offset).Take(p.Payload.Length).ToArray()).ToList();
                Assert.Equal(packets.Count + 7, sequence);
                Assert.Equal(packets.Select((p, i) => i == packets.Count - 1), packets.Select(p => p.Marker));
                Assert.True(packets.Count > 1 && packets.All(p => p.PayloadType == 26 && p.Timestamp == 90000u));
            }

            // Header: type-specific 0, offset 0, type 1 (4:2:0), Q 255, 32/8, 16/8; then the two 8-bit tables.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 255, 4, 2, 0, 0, 0, 128 }, payloads[0].Take(12).ToArray());
            var sos = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xDA);
            var scanStart = sos + 2 + ((jpeg[sos + 2] << 8) | jpeg[sos + 3]);
            var scan = new List<byte>();
            foreach (var payload in payloads)
            {
                var offset = (payload[1] << 16) | (payload[2] << 8) | payload[3];
                Assert.Equal(scan.Count, offset);
                scan.AddRange(payload.Skip(scan.Count == 0 ? 140 : 8));
            }
            Assert.Equal(jpeg.Skip(scanStart).Take(jpeg.Length - 2 - scanStart), scan);

            // A Huffman table other than the standard one cannot be rebuilt by the receiver.
            var dht = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC4);
            jpeg[dht + 5 + 16] ^= 1;
            using (var bytes = memory.CreateReferencedBytesFrom(jpeg))
                Assert.Throws<RtspHuffmanCoeffsException>(() => MjpegPacketizer.Packetize(memory, bytes, ref sequence, 0u, 255u, 255, 200));
        }

        // An RTSP client's request: a request line is told apart by its method (RTSP tunnelled over HTTP first),
        // an OPTIONS request gives its address and sequence number, and without a sequence number it is a bad
        // request.
        [Fact]
        public void AnRtspRequestIsClassifiedAndParsedAndOneWithoutCSeqIsRefused()
        {
            const string options = "OPTIONS rtsp://127.0.0.1:554/rtsp?channel=1 RTSP/1.0\r\nCSeq: 7\r\n\r\n";
            Assert.True(RtspCommandsBuilder.IsRtspRequest(options));
            Assert.Equal(CommandTypes.Options, RtspCommandsBuilder.GetCommandType(options));
            Assert.Equal(CommandTypes.HttpGet, RtspCommandsBuilder.GetCommandType("GET /rtsp HTTP/1.0\r\nAccept: application/x-rtsp-tunnelled\r\n\r\n"));
            Assert.Equal(CommandTypes.Unknown, RtspCommandsBuilder.GetCommandType("RECORD rtsp://127.0.0.1/ RTSP/1.0\r\nCSeq: 1\r\n"));

            var request = OptionsRequest.Parse(options);
            Assert.Equal("rtsp://127.0.0.1:554/rtsp?channel=1", request.Url);
            Assert.Equal(7, request.CSeq);
            Assert.Contains("Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN, GET_PARAMETER, PAUSE", request.CreateResponse(true).Serialize());

            Assert.Throws<Gardalor.ClientServer.Rtsp.Exceptions.RtspBadRequestException>(() => OptionsRequest.Parse("OPTIONS rtsp://127.0.0.1/ RTSP/1.0\r\n\r\n"));
        }

        // Real-time frames to RTSP clients: a frame's H.264 units are split at their start codes and put
        // into RTP packets, a large unit as FU-A fragments (start, middle, end; the marker on the last),
        // the sequence number advancing per packet; once the packets are sent and let go, every byte
        // goes back to the memory manager.
        [Fact]
        public void AnH264FrameBecomesRtpPacketsAndGivesItsMemoryBack()
        {
            var memory = new BytesMemoryManager(1 << 20, 4096);
            var frame = new byte[] { 0, 0, 0, 1, 0x67, 1, 2, 3, 0, 0, 0, 1, 0x65 }.Concat(Enumerable.Repeat((byte)7, 3000)).ToArray();
            ushort sequenceNumber = 100;
            var packets = new List<RtpPacket>();
            using (var frameBytes = memory.CreateReferencedBytesFrom(frame))
            using (var units = BytesReferencer.SplitNalUnits(frameBytes, true))
            {
                Assert.Equal(new[] { 4, 3001 }, units.Select(u => u.Length).ToArray());
                foreach (var unit in units)
                    using (var unitPackets = FuaRtpPacketizer.PacketizeFragmented(memory, unit, ref sequenceNumber, 9000))
                        packets.AddRange(unitPackets.Select(p => (RtpPacket)p.CreateReferencedCopy()));
            }

            Assert.Equal(104, sequenceNumber);
            Assert.Equal(new ushort[] { 100, 101, 102, 103 }, packets.Select(p => p.SequenceNumber).ToArray());
            Assert.Equal(new[] { 4, 1442, 1442, 122 }, packets.Select(p => p.Payload.Length).ToArray());
            Assert.Equal(new byte[] { 0x85, 0x05, 0x45 }, packets.Skip(1).Select(p => p.Payload[1]).ToArray());
            Assert.All(packets.Skip(1), p => Assert.Equal(0x7C, p.Payload[0]));
            Assert.Equal(new[] { true, false, false, true }, packets.Select(p => p.Marker).ToArray());

            packets.ForEach(p => p.Dispose());
            Assert.Equal(0, memory.BytesInUse);
        }

        // A copy of a packed frame takes one reference of the packets; once the frame and its copy are disposed, the
        // packets' bytes go back to the memory manager.
        [Fact]
        public void ACopiedRtpFrameGivesItsMemoryBackOnceItAndTheCopyAreDisposed()
        {
            var memory = new BytesMemoryManager(1 << 20, 4096);
            ushort sequenceNumber = 0;
            using (var unit = memory.CreateReferencedBytesFrom(new byte[] { 0x65, 1, 2, 3 }))
            using (var units = FuaRtpPacketizer.PacketizeFragmented(memory, unit, ref sequenceNumber, 9000))
            using (var packets = new ReferencedList<RtpPacket>())
            {
                foreach (var packet in units)
                    packets.Add(packet);
                var packed = new RtpPackedFrame(Gardalor.ClientServer.Rtsp.MediaSources.RtpFrameTypes.H264I, packets);
                ((IDisposable)packed.CreateReferencedCopy()).Dispose();
                packed.Dispose();
                var data = new RtpFrameData(Gardalor.ClientServer.Rtsp.MediaSources.RtpFrameTypes.H264I, packets);
                ((IDisposable)data.CreateReferencedCopy()).Dispose();
                data.Dispose();
            }
            Assert.Equal(0, memory.BytesInUse);
        }

        // A unit of exactly the MTU fits one packet: it goes out whole, with the marker, not as a lone start fragment.
        [Fact]
        public void AnH264UnitOfTheMtuGoesOutInOnePacketWithTheMarker()
        {
            var memory = new BytesMemoryManager(1 << 20, 4096);
            var unit = new byte[] { 0x65 }.Concat(Enumerable.Repeat((byte)7, 1439)).ToArray();
            ushort sequenceNumber = 0;
            using (var unitBytes = memory.CreateReferencedBytesFrom(unit))
            using (var packets = NalFragmenter.FragmentNal(memory, unitBytes, ref sequenceNumber, 1, 1440))
            {
                var packet = packets.Single();
                Assert.True(packet.Marker);
                Assert.Equal(1440, packet.Payload.Length);
                Assert.Equal(0x65, packet.Payload[0]);
            }
        }

        [Fact]
        public void ParseAuthorization_ReadsBasicCredentials_NullWithoutThem()
        {
            var header = Convert.ToBase64String(Encoding.UTF8.GetBytes("operator:5f4dcc3b:x"));
            var request = "DESCRIBE rtsp://127.0.0.1/live RTSP/1.0\r\nCSeq: 2\r\nAuthorization: Basic " + header + "\r\n\r\n";

            var authInfo = AuthorizationParser.ParseAuthorization(request);

            Assert.Equal("operator", authInfo.UserName);
            Assert.Equal("5f4dcc3b:x", authInfo.Password);
            Assert.Null(AuthorizationParser.ParseAuthorization("OPTIONS * RTSP/1.0\r\nCSeq: 1\r\n\r\n"));
        }
    }
}
