using Xunit;

namespace Backend.Tests
{
    // The bit reader (BitReader) the H.264/HEVC parameter-set readers rest on: bits most significant first, Exp-Golomb
    // codes.
    public class BitReaderTests
    {
        private sealed class InOrder : BitSource
        {
            public override int ReadBit(BitReader reader, int bytePosition) => bytePosition;
        }

        [Fact]
        public void ReadsExpGolombCodesAndStopsAtTheEndOfTheRange()
        {
            // 1 | 010 | 011 | 00100 | 0 -> ue(v) 0, 1, 2, 3, then the range ends.
            var reader = new BitReader(new byte[] { 0xFF, 0b1010_0110, 0b0100_0000 }, 1, 2, new InOrder());
            Assert.Equal(0, reader.ReadUnsignedExpGolomb());
            Assert.Equal(1, reader.ReadUnsignedExpGolomb());
            Assert.Equal(2, reader.ReadUnsignedExpGolomb());
            Assert.Equal(3, reader.ReadUnsignedExpGolomb());
            reader.BitPosition = 16;
            Assert.Equal(-1, reader.ReadBit());
        }
    }
}
