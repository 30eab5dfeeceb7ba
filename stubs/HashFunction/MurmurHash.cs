// Stands in for the System.Data.HashFunction.MurmurHash package (not served here): MurmurHash3, x64 128-bit variant
// (and the x86 32-bit one for HashSizeInBits 32), over the Interfaces/Core packages' IHashValue/HashValue.
using System.Data.HashFunction.Core.Utilities;

namespace System.Data.HashFunction.MurmurHash
{
    public class MurmurHash3Config
    {
        public int HashSizeInBits { get; set; } = 32;

        public uint Seed { get; set; }
    }

    public interface IMurmurHash3
    {
        IHashValue ComputeHash(byte[] data);
    }

    public class MurmurHash3Factory
    {
        public static MurmurHash3Factory Instance { get; } = new MurmurHash3Factory();

        public IMurmurHash3 Create(MurmurHash3Config config)
        {
            if (config.HashSizeInBits != 32 && config.HashSizeInBits != 128)
                throw new ArgumentOutOfRangeException(nameof(config), "HashSizeInBits must be 32 or 128.");
            return new MurmurHash3(config.HashSizeInBits, config.Seed);
        }

        private sealed class MurmurHash3 : IMurmurHash3
        {
            private readonly int _bits;
            private readonly uint _seed;

            public MurmurHash3(int bits, uint seed)
            {
                _bits = bits;
                _seed = seed;
            }

            public IHashValue ComputeHash(byte[] data)
            {
                return new HashValue(_bits == 32 ? Hash32(data, _seed) : Hash128(data, _seed), _bits);
            }

            private static byte[] Hash32(byte[] data, uint seed)
            {
                const uint c1 = 0xcc9e2d51, c2 = 0x1b873593;
                var h = seed;
                var blocks = data.Length / 4;
                for (var i = 0; i < blocks; i++)
                {
                    var k = BitConverter.ToUInt32(data, i * 4);
                    k *= c1; k = Rotl(k, 15); k *= c2;
                    h ^= k; h = Rotl(h, 13); h = h * 5 + 0xe6546b64;
                }
                uint t = 0;
                var tail = blocks * 4;
                switch (data.Length & 3)
                {
                    case 3: t ^= (uint)data[tail + 2] << 16; goto case 2;
                    case 2: t ^= (uint)data[tail + 1] << 8; goto case 1;
                    case 1:
                        t ^= data[tail];
                        t *= c1; t = Rotl(t, 15); t *= c2; h ^= t;
                        break;
                }
                h ^= (uint)data.Length;
                h = Fmix(h);
                return BitConverter.GetBytes(h);
            }

            private static byte[] Hash128(byte[] data, uint seed)
            {
                const ulong c1 = 0x87c37b91114253d5, c2 = 0x4cf5ad432745937f;
                ulong h1 = seed, h2 = seed;
                var blocks = data.Length / 16;
                for (var i = 0; i < blocks; i++)
                {
                    var k1 = BitConverter.ToUInt64(data, i * 16);
                    var k2 = BitConverter.ToUInt64(data, i * 16 + 8);
                    k1 *= c1; k1 = Rotl(k1, 31); k1 *= c2; h1 ^= k1;
                    h1 = Rotl(h1, 27); h1 += h2; h1 = h1 * 5 + 0x52dce729;
                    k2 *= c2; k2 = Rotl(k2, 33); k2 *= c1; h2 ^= k2;
                    h2 = Rotl(h2, 31); h2 += h1; h2 = h2 * 5 + 0x38495ab5;
                }
                ulong t1 = 0, t2 = 0;
                var tail = blocks * 16;
                var rest = data.Length & 15;
                for (var i = rest - 1; i >= 8; i--)
                    t2 ^= (ulong)data[tail + i] << ((i - 8) * 8);
                if (rest > 8)
                {
                    t2 *= c2; t2 = Rotl(t2, 33); t2 *= c1; h2 ^= t2;
                }
                for (var i = Math.Min(rest, 8) - 1; i >= 0; i--)
                    t1 ^= (ulong)data[tail + i] << (i * 8);
                if (rest > 0)
                {
                    t1 *= c1; t1 = Rotl(t1, 31); t1 *= c2; h1 ^= t1;
                }
                h1 ^= (ulong)data.Length; h2 ^= (ulong)data.Length;
                h1 += h2; h2 += h1;
                h1 = Fmix(h1); h2 = Fmix(h2);
                h1 += h2; h2 += h1;
                var hash = new byte[16];
                Array.Copy(BitConverter.GetBytes(h1), 0, hash, 0, 8);
                Array.Copy(BitConverter.GetBytes(h2), 0, hash, 8, 8);
                return hash;
            }

            private static uint Rotl(uint x, int r) => (x << r) | (x >> (32 - r));

            private static ulong Rotl(ulong x, int r) => (x << r) | (x >> (64 - r));

            private static uint Fmix(uint h)
            {
                h ^= h >> 16; h *= 0x85ebca6b; h ^= h >> 13; h *= 0xc2b2ae35; h ^= h >> 16;
                return h;
            }

            private static ulong Fmix(ulong k)
            {
                k ^= k >> 33; k *= 0xff51afd7ed558ccd; k ^= k >> 33; k *= 0xc4ceb9fe1a85ec53; k ^= k >> 33;
                return k;
            }
        }
    }
}
