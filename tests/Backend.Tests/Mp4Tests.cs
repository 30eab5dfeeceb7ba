using System;
using System.IO;
using System.Linq;
using System.Text;
using Basic.Parsing.ContentLevel;
using Xunit;

namespace Backend.Tests
{
    // The archive's MP4 reader (Basic.Parsing.ContentLevel) over a movie built box by box in memory.
    public class Mp4Tests
    {
        static byte[] U16(int v) => new[] { (byte)(v >> 8), (byte)v };

        static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static byte[] Zeros(int n) => new byte[n];

        static byte[] Box(string type, params byte[][] parts)
        {
            var body = parts.SelectMany(p => p).ToArray();
            return U32((uint)(8 + body.Length)).Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        static byte[] Full(string type, uint versionAndFlags, params byte[][] parts) =>
            Box(type, new[] { U32(versionAndFlags) }.Concat(parts).ToArray());

        static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E };

        static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        static readonly byte[] Sample1 = { 0, 0, 0, 3, 0x65, 0x88, 0x84 };

        static readonly byte[] Sample2 = { 0, 0, 0, 2, 0x41, 0x9A };

        // ftyp, moov (mvhd, one H.264 trak) and mdat with two samples in one chunk; only sample 1 is
        // a sync sample.
        static byte[] Movie()
        {
            var ftyp = Box("ftyp", Encoding.ASCII.GetBytes("isom"), U32(0x200), Encoding.ASCII.GetBytes("isomavc1"));
            Func<uint, byte[]> moov = chunkOffset => Box("moov",
                Full("mvhd", 0, Zeros(8), U32(90000), U32(6000), U32(0x10000), U16(0x100), Zeros(10), Zeros(36), Zeros(24), U32(2)),
                Box("trak",
                    Full("tkhd", 7, Zeros(8), U32(1), Zeros(4), U32(6000), Zeros(8), Zeros(4), U16(0), Zeros(2), Zeros(36), U32(320 << 16), U32(240 << 16)),
                    Box("mdia",
                        Full("mdhd", 0, Zeros(8), U32(90000), U32(6000), U16(0x55C4), Zeros(2)),
                        Full("hdlr", 0, Zeros(4), Encoding.ASCII.GetBytes("vide"), Zeros(12), Encoding.ASCII.GetBytes("Video\0")),
                        Box("minf",
                            Full("vmhd", 1, Zeros(8)),
                            Box("dinf", Full("dref", 0, U32(1), Full("url ", 1))),
                            Box("stbl",
                                Full("stsd", 0, U32(1),
                                    Box("avc1", Zeros(6), U16(1), Zeros(16), U16(320), U16(240), U32(0x480000), U32(0x480000), Zeros(4), U16(1), Zeros(32), U16(0x18), U16(0xFFFF),
                                        Box("avcC", new byte[] { 1, 0x42, 0, 0x1E, 0xFF, 0xE1 }, U16(Sps.Length), Sps, new byte[] { 1 }, U16(Pps.Length), Pps))),
                                Full("stts", 0, U32(1), U32(2), U32(3000)),
                                Full("stsc", 0, U32(1), U32(1), U32(2), U32(1)),
                                Full("stsz", 0, U32(0), U32(2), U32((uint)Sample1.Length), U32((uint)Sample2.Length)),
                                Full("stco", 0, U32(1), U32(chunkOffset)),
                                Full("stss", 0, U32(1), U32(1)))))));
            var moovLength = moov(0).Length;
            return ftyp.Concat(moov((uint)(ftyp.Length + moovLength + 8))).Concat(Box("mdat", Sample1, Sample2)).ToArray();
        }

        static byte[] Bytes(TimedChunk frame) => frame.Chunk.Buffer.Skip(frame.Chunk.BeginOffset).Take(frame.Chunk.Length).ToArray();

        // The archive's MP4 reader walks the boxes down to the sample table and gives the frames back
        // in Annex B form: the key frame with SPS and PPS in front, then the next frame alone.
        [Fact]
        public void SampleReaderGivesTheFramesOfABuiltMovie()
        {
            using (var reader = ReaderFactory.Create(new MemoryStream(Movie())))
            {
                TimedChunk frame;
                Assert.Equal(ReadFrameStatus.Success, reader.ReadFrame(out frame));
                Assert.Equal(TimeSpan.Zero, frame.Duration);
                Assert.Equal(new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84 }, Bytes(frame));

                Assert.Equal(ReadFrameStatus.Success, reader.ReadFrame(out frame));
                Assert.Equal(TimeSpan.FromSeconds(3000 / 90000.0), frame.Duration);
                Assert.Equal(new byte[] { 0, 0, 0, 1, 0x41, 0x9A }, Bytes(frame));

                Assert.Equal(ReadFrameStatus.EndOfFile, reader.ReadFrame(out frame));
            }
        }

        // A box that claims more bytes than the file holds is refused.
        [Fact]
        public void ABoxLongerThanTheFileIsRefused()
        {
            var movie = Movie();
            var cut = movie.Take(movie.Length - 3).ToArray();
            var error = Assert.Throws<Exception>(() => ReaderFactory.Create(new MemoryStream(cut)));
            Assert.Equal("INVALID_FORMAT", error.Message);
        }

        // An elementary stream descriptor with a URL and an OCR stream id (flag bits 0x60): each optional
        // field is read by its own flag, and the descriptor is written back byte for byte.
        [Fact]
        public void EsDescriptorReadsItsOptionalFieldsByTheirFlagsAndWritesThemBack()
        {
            var bytes = new byte[] { 0x03, 9, 0x00, 0x01, 0x60, 3, (byte)'a', (byte)'b', (byte)'c', 0x00, 0x07 };

            var descriptor = (EsDescriptor)new DescriptorReader().ReadDescriptor(new BoxStream(new MemoryStream(bytes)));

            Assert.Equal(1, descriptor.EsId);
            Assert.Equal(0, descriptor.DependsOnEsId);
            Assert.Equal("abc", descriptor.Url);
            Assert.Equal(7, descriptor.OcrStreamId);

            var written = new MemoryStream();
            descriptor.Write(new BoxStream(written));
            Assert.Equal(bytes, written.ToArray());
        }
    }
}
