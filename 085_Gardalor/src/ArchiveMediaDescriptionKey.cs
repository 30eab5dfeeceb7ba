/*
 * A value key pairing an archive media key with an integer index, used to key stored records.
 * Equality compares both the media key and the index, while the hash uses only the media key, so
 * every index of one media shares a hash bucket. GetKeysForArchive expands a media key into
 * indices 0 to 2 so that callers can look up across all of them.
 */
using Gardalor.NewArchive;
using System;
using System.Collections.Generic;
internal struct ArchiveMediaDescriptionKey : IEquatable<ArchiveMediaDescriptionKey>
{
    public readonly int Index;
    public readonly ArchiveMediaKey ArchiveKey;
    public ArchiveMediaDescriptionKey(ArchiveMediaKey key, int dplNumber = 0) : this(key.ArchiveType, key.MediaType, key.UniqueMediaKey, dplNumber)
    {
    }
    public ArchiveMediaDescriptionKey(ArchiveTypes archiveType, Gardalor.NewArchive.MediaTypes mediaType, Guid uniqueMediaKey, int dplNumber = 0)
    {
        this.ArchiveKey = new ArchiveMediaKey(archiveType, mediaType, uniqueMediaKey);
        this.Index = dplNumber;
    }
    public static int SerializedSize
    {
        get
        {
            // The header is followed by fields of 4, 4, 16 and 4 bytes; 16 is the byte size of a
            // Guid.
            return SerializationHelper.GetHeaderSize() + 4 + 4 + 16 + 4;
        }
    }
    /// <summary>
    /// Gives the same result as Equals(object).
    /// </summary>
    public bool ValueEquals(object obj)
    {
        if (!(obj is ArchiveMediaDescriptionKey))
        {
            return false;
        }
        ArchiveMediaDescriptionKey archiveMediaDescriptionKey = (ArchiveMediaDescriptionKey)obj;
        return this.ArchiveKey.Equals(archiveMediaDescriptionKey.ArchiveKey) && this.Index.Equals(archiveMediaDescriptionKey.Index);
    }
    public bool Equals(ArchiveMediaDescriptionKey other)
    {
        return this.ArchiveKey.Equals(other.ArchiveKey) && this.Index.Equals(other.Index);
    }
    public override bool Equals(object obj)
    {
        if (!(obj is ArchiveMediaDescriptionKey))
        {
            return false;
        }
        return this.Equals((ArchiveMediaDescriptionKey)obj);
    }
    public override int GetHashCode()
    {
        return this.ArchiveKey.GetHashCode();
    }
    public static List<ArchiveMediaDescriptionKey> GetKeysForArchive(ArchiveMediaKey key)
    {
        List<ArchiveMediaDescriptionKey> list = new List<ArchiveMediaDescriptionKey>();
        // Yields three keys with indices 0, 1 and 2 in that order, so a caller stopping at its
        // first hit prefers the lowest index.
        for (int i = 0; i < 3; i++)
        {
            list.Add(new ArchiveMediaDescriptionKey(key, i));
        }
        return list;
    }
}
