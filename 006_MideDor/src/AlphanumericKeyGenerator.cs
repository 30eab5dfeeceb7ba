/*
 * Builds an eight-character key from a string by hashing it with
 * BasicAuthEncoder.ComputeMd5HashBytes and folding each pair of hash bytes into one letter or
 * digit.
 */
using System.Text;

internal static class AlphanumericKeyGenerator
{
    static byte ToAlphanumericChar(byte left, byte right)
    {
        var x = (left + right) % 62;
        // Values 0–9 become digits, 10–35 become A–Z and 36–61 become a–z; for example, bytes 200
        // and 100 give 300 % 62 = 52, which is 'q'.
        return (byte)((x >= 0 && x <= 9) ? (48 + x) : ((x >= 10 && x <= 35) ? (55 + x) : (61 + x)));
    }

    public static string ConvertHexToAlphanumericKey(string url)
    {
        var uuid = new byte[8];
        var bib = BasicAuthEncoder.ComputeMd5HashBytes(url);

        for(int i = 0, t = bib.Length / 2; i < t; i++)
        {
            uuid[i] = ToAlphanumericChar(bib[2 * i], bib[2 * i + 1]);
        }

        return Encoding.ASCII.GetString(uuid);
    }
}
