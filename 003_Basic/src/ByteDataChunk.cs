/*
 * Holds byte-buffer helpers: a page-size rounding routine and extension methods that copy, zero
 * and hex-format regions of an IReferencedBytes, whose Buffer, Offset and Length describe a window
 * into a larger array. Every copy writes at dest.Offset plus the given offset. Bounds are enforced
 * only by Buffer.BlockCopy, which throws when a range runs past either underlying array.
 */
using System;
using Gardalor;
using Basic.Data;

class ResourceHolder : IDisposable
{
    public ResourceHolder(object tmp)
    {
    }

    ~ResourceHolder()
    {
    }

    public void Dispose()
    {
    }
}

public static class BufferSizes
{
    public const int PageSize = 4096;
    public const int MaxBufferSize = 10 * 1024 * 1024;

    public static int RoundUpToPageSize(int size)
    {
        // Integer ceiling division followed by a multiply: 5000 gives (5000 + 4095) / 4096 = 2
        // pages, so 8192, while exact multiples and 0 come back unchanged.
        return ((size + PageSize - 1) / PageSize) * PageSize;
    }
}

public static class ReferencedBytesExtensions
{
    public static void CopyFrom(this IReferencedBytes dest, IReferencedBytes source, int offset = 0)
    {
        Buffer.BlockCopy(source.Buffer, source.Offset, dest.Buffer, dest.Offset + offset, source.Length);
    }

    /// <summary>
    /// The two offsets move the source and destination windows independently, and length takes the
    /// place of source.Length.
    /// </summary>
    public static void CopyFrom(this IReferencedBytes dest, IReferencedBytes source, int destOffset, int sourceOffset, int length)
    {
        Buffer.BlockCopy(source.Buffer, source.Offset + sourceOffset, dest.Buffer, dest.Offset + destOffset, length);
    }


    public static void CopyFrom(this IReferencedBytes dest, byte[] source, int offset = 0)
    {
        Buffer.BlockCopy(source, 0, dest.Buffer, dest.Offset + offset, source.Length);
    }

    public static void CopyFrom(this IReferencedBytes dest, ByteDataChunk source, int offset = 0)
    {
        Buffer.BlockCopy(source.Buffer, source.BeginOffset, dest.Buffer, dest.Offset + offset, source.Length);
    }

    public static void Clear(this IReferencedBytes bytes)
    {
        Array.Clear(bytes.Buffer, bytes.Offset, bytes.Length);
    }

    public static string ToHexString(this IReferencedBytes bytes)
    {
        char[] ret = new char[bytes.Length * 2];

        for(int i = 0; i < bytes.Length; ++i)
        {
            // Each byte becomes two characters, high nibble first, so 0x3C becomes "3C".
            int highDigit = bytes[i] >> 4;

            ret[i * 2] = HexUpper(highDigit);

            int lowDigit = bytes[i] & 0xF;

            ret[i * 2 + 1] = HexUpper(lowDigit);
        }

        return new string(ret);
    }

    private static char HexUpper(int val)
    {
        // Branch-free digit: for val below 10 the shift yields -1, which the mask turns into -7,
        // so 48 + val gives '0' to '9'. Otherwise the term is 0 and 55 + val gives 'A' to 'F'; for
        // example, 12 gives 67, which is 'C'.
        return (char)(55 + val + ((val - 10) >> 31 & -7));
    }
}
