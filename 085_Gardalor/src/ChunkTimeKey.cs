/*
 * Immutable key that identifies a chunk by timestamp plus an ordinal, so equal timestamps stay
 * distinct.
 */
using System;

internal struct ChunkTimeKey
{
    /// <summary>
    /// Kept as ToBinary output so that the DateTime Kind survives the round trip in Time.
    /// </summary>
    private readonly long _timeBinary;

    public readonly long Ordinal;

    public DateTime Time
    {
        get
        {
            return DateTime.FromBinary(_timeBinary);
        }
    }

    public ChunkTimeKey(DateTime time, long ordinal)
    {
        _timeBinary = time.ToBinary();
        Ordinal = ordinal;
    }

    public int SizeInBytes
    {
        get
        {
            // Two 8-byte long fields, the time binary and the ordinal, give 16.
            return 16;
        }
    }

    public bool Equals(object a)
    {
        if (!(a is ChunkTimeKey))
        {
            return false;
        }
        ChunkTimeKey other = (ChunkTimeKey)a;
        // Keys are equal only when both the decoded Time and the Ordinal match.
        return (!Time.Equals(other.Time) ? false : Ordinal == other.Ordinal);
    }
}
