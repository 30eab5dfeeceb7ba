/*
 * Describes a fixed-size archive header made of a data offset, an index offset, a stream key and
 * the Magic marker. It recognises a header buffer by its exact length and its leading Magic bytes.
 */
using FirebirdSql.Data.FirebirdClient;
using Gardalor;

class ArchiveHeader
{
    public readonly long DataOffset;
    public readonly long IndexOffset;
    public readonly ArchiveStreamKey Id;

    /// <summary>
    /// Empty header: both offsets are zero and the key is the default.
    /// </summary>
    public ArchiveHeader()
        : this(0, 0, default(ArchiveStreamKey))
    { }

    public ArchiveHeader(long a, long b, ArchiveStreamKey c)
    {
        DataOffset = a;

        IndexOffset = b;

        Id = c;
    }

    public static int HeaderSize {
        get { return ArchiveStreamKey.SizeInBytes + 8 + 8 + Magic.Length; } // 16 - first and second fields, Magic - your own
    }

    public static bool HasValidMagic(IReferencedBytes a)
    {
        // A buffer that is not exactly HeaderSize long is rejected before any byte is compared.
        if (a.Length != HeaderSize) return false;
        
        for (int i = 0; i < Magic.Length; i++)
        {
            if (Magic[i] != a[i]) return false;
        }

        return true;
    }


    public readonly static byte[] Magic = new byte[] { 95, 218, 223, 101, 65, 223, 163, 219,
                                             20, 226, 119, 124, 249, 6, 155, 115,
                                             116, 28, 99, 213, 195, 234, 175, 23,
                                             117, 243, 155, 71, 0, 26, 26, 112 };
}
