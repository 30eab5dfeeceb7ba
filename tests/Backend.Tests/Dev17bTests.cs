using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using System.Text;
using Xunit;

namespace Backend.Tests
{
    // Files G-O directly in 006_MideDor/src (issues 24, 30), part dev17b (session 13).
    public class Dev17bTests
    {
        private static byte[] Part(string headers, byte[] body)
        {
            return Encoding.ASCII.GetBytes(headers).Concat(body).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        // MjpegFrameReader on the multipart answer of an MJPEG camera: each part's body by its Content-Length
        // (or DataLen), its Content-Type kept, and null at the end of the stream.
        [Fact]
        public void MjpegFrameReaderSplitsMultipartStream()
        {
            var one = new byte[] { 0xFF, 0xD8, 1, 2, 0xFF, 0xD9 };
            var two = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            var bytes = Part("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: 6\r\n\r\n", one)
                .Concat(Part("--myboundary\r\nContent-Type: image/jpeg\r\nDataLen: 300000\r\n\r\n", two)).ToArray();
            var reader = new MjpegFrameReader(new MemoryStream(bytes));

            Assert.Equal(one, reader.ReadSegment());
            Assert.Equal("image/jpeg", reader.ContentType);
            Assert.Equal(two, reader.ReadSegment());
            Assert.Equal(300000, reader.ExpectedLength);
            Assert.Null(reader.ReadSegment());
        }

        // A length beyond the reader's limit is bad camera data, not a buffer to grow.
        [Fact]
        public void MjpegFrameReaderRejectsOversizedLength()
        {
            var bytes = Encoding.ASCII.GetBytes("--b\r\nContent-Length: 999999999\r\n\r\n");
            var reader = new MjpegFrameReader(new MemoryStream(bytes));
            Assert.Throws<IOException>(() => reader.ReadSegment());
        }
        private sealed class Session : RtspParserBase7
        {
            public override bool ParseSessionDescription(string sdp, bool bIPv6) { return true; }
            public override bool ParseSetupResponse(string sdpMessage, bool bInterleaved) { return true; }
            public override bool ParseTransportPorts(string sdpMessage, bool bInterleaved) { return true; }
        }

        // One interleaved RTP packet as the camera sends it on the RTSP connection: '$', channel, length, RTP.
        private static byte[] Interleaved(byte channel, ushort seq, bool marker, byte payloadType, params byte[] payload)
        {
            var rtp = new byte[] { 0x80, (byte)((marker ? 0x80 : 0) | payloadType), (byte)(seq >> 8), (byte)seq,
                0, 0, 0x10, 0, 0x12, 0x34, 0x56, 0x78 }.Concat(payload).ToArray();
            return new byte[] { 0x24, channel, (byte)(rtp.Length >> 8), (byte)rtp.Length }.Concat(rtp).ToArray();
        }

        // InterleavedRtpReader on an RTSP-over-TCP stream: each subscribed channel/payload type gets its payloads
        // with the marker; a sequence gap inside a frame is reported as a null payload; an RTSP reply between
        // packets and packets of other channels are skipped; the end of the connection is an error.
        [Fact]
        public void InterleavedRtpReaderDeliversSubscribedPayloads()
        {
            var got = new List<Tuple<byte[], bool>>();
            var subscriptions = new List<SubscriptionInfo>
            {
                new SubscriptionInfo(0, 0, 96, null, false, (data, marker) => got.Add(Tuple.Create(data, marker)), null)
            };
            var bytes = Interleaved(0, 10, false, 96, 1, 2)
                .Concat(Interleaved(0, 11, true, 96, 3))
                .Concat(Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 5\r\n\r\n"))
                .Concat(Interleaved(2, 1, true, 96, 9))
                .Concat(Interleaved(0, 12, false, 96, 4))
                .Concat(Interleaved(0, 14, true, 96, 5))
                .ToArray();
            var reader = new InterleavedRtpReader(new MemoryStream(bytes), new MemoryStream(), subscriptions, new Session());

            Assert.Throws<Exception>(() => reader.ReceiveFrames(CancellationToken.None));
            Assert.Equal(4, got.Count);
            Assert.Equal(new byte[] { 1, 2 }, got[0].Item1);
            Assert.False(got[0].Item2);
            Assert.Equal(new byte[] { 3 }, got[1].Item1);
            Assert.True(got[1].Item2);
            Assert.Equal(new byte[] { 4 }, got[2].Item1);
            Assert.Null(got[3].Item1);
            Assert.True(got[3].Item2);
        }
    }
}
