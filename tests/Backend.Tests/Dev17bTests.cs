using System.IO;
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
    }
}
