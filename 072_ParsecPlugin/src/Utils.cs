/*
 * Shared helpers for random values and joining byte arrays. RandomUtil guards one static Random
 * and one cryptographic generator with locks, since neither call is made concurrently on the
 * shared instance. Concat sums the lengths first, then copies each array in order into a single
 * buffer.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public static class RandomUtil
{
    private static readonly Random Rnd = new Random();
    private static readonly RandomNumberGenerator Crypto = RandomNumberGenerator.Create();

    /// <summary>
    /// maxValue is exclusive: NextInt(1, 7) returns a value from 1 to 6.
    /// </summary>
    public static int NextInt(int minValue, int maxValue)
    {
        lock (Rnd)
        {
            return Rnd.Next(minValue, maxValue);
        }
    }

    public static int NextInt ()
    {
        lock (Rnd)
        {
            return Rnd.Next();
        }
    }

    public static byte[] NextRandomBytes(int bytesCount)
    {
        lock (Crypto)
        {
            var value = new byte[bytesCount];
            Crypto.GetBytes(value);
            return value;
        }
    }
}

public static class ByteArrayHelpers
{
    /// <summary>
    /// Объединяет набор массивов байт в один 
    /// </summary>
    /// <param name="source">Набор массивов байт</param>
    /// <returns></returns>
    public static byte[] Concat(params byte[][] source)
    {
        // A null array among the inputs throws here, before any copying.
        int length = source.Sum(b => b.Length);

        var bytes = new byte[length];
        var offset = 0;
        foreach (byte[] chunk in source)
        {
            Buffer.BlockCopy(chunk, 0, bytes, offset, chunk.Length);
            offset += chunk.Length;
        }
        return bytes;
    }
}
