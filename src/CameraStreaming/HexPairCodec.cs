/*
 * Turns a Base64 string into an 8-character ASCII name by folding each pair of decoded bytes into
 * one alphanumeric character.
 */
namespace CameraStreaming
{
    using System.Text;
    using StreamHelpers;

    internal static class HexPairCodec
    {
        /// <summary>
        /// The pair sum mod 62 maps 0–9 to '0'–'9', 10–35 to 'A'–'Z' and 36–61 to 'a'–'z'. For
        /// example, 100 + 20 = 120, 120 % 62 = 58, and 58 + 61 = 119 gives 'w'.
        /// </summary>
        private static byte ToAlphanumericChar(byte source1, byte source2)
        {
            int newVal = (source1 + source2) % 62;

            if (newVal < 0 || newVal > 9)
            {
                if (newVal >= 10 && newVal <= 35)
                    return (byte)(newVal + 55);
                else
                    return (byte)(newVal + 61);
            }
            else
            {
                return (byte)(newVal + 48);
            }
        }

        /// <summary>
        /// The input must decode to at most 16 bytes. Fewer pairs leave trailing zero bytes, which
        /// become NUL characters, and an odd final byte is ignored.
        /// </summary>
        public static string DecodeHexPairs(string name)
        {
            var asciName = new byte[8];

            var bytes = BitConverterHelper.DecodeBase64(name);
            for (int i = 0, c = bytes.Length / 2; i < c; i++)
            {
                asciName[i] = ToAlphanumericChar(bytes[2 * i], bytes[2 * i + 1]);
            }

            return System.Text.Encoding.ASCII.GetString(asciName);
        }
    }
}
