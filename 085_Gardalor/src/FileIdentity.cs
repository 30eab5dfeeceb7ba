/*
 * Identifies a stored file by its file and volume ids while also carrying its creation and volume
 * time keys, length and policy. Equals and GetHashCode use only the two ids, whereas MatchesOther
 * compares every field except Policy.
 */
using System;

internal struct FileIdentity : IEquatable<FileIdentity>
{
    public readonly ChunkTimeKey Created;
    public readonly ChunkTimeKey Volume;
    public readonly long Length;
    public readonly Guid FileId;
    public readonly Guid VolumeId;
    public readonly PointD Policy;

    public FileIdentity(ChunkTimeKey created, ChunkTimeKey volume, long length, Guid volumeId, Guid fileId, PointD policy)
    {
        Created = created;
        Volume = volume;
        Length = length;
        VolumeId = volumeId;
        FileId = fileId;
        Policy = policy;
    }

    public int Size
    {
        get
        {
            // The serialized size is the header, both time keys, 8 bytes for Length, 32 bytes for
            // the two Guids at 16 each, and the policy.
            return SerializationHelper.GetHeaderSize() + Created.SizeInBytes + Volume.SizeInBytes + 8 + 32 + Policy.SerializedSize;
        }
    }

    public bool MatchesOther(object obj)
    {
        if (!(obj is FileIdentity))
        {
            return false;
        }
        var other = (FileIdentity)obj;
        // Two identities with the same ids but a different Length are Equal yet fail this check.
        return Created.Equals(other.Created)
            && Volume.Equals(other.Volume)
            && Length.Equals(other.Length)
            && FileId.Equals(other.FileId)
            && VolumeId.Equals(other.VolumeId);
    }

    /// <summary>
    /// Only the ids take part, so identities that differ in time keys, length or policy are still
    /// equal; GetHashCode combines the same two ids to stay consistent with this.
    /// </summary>
    public bool Equals(FileIdentity other)
    {
        return FileId.Equals(other.FileId) && VolumeId.Equals(other.VolumeId);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is FileIdentity))
        {
            return false;
        }
        return Equals((FileIdentity)obj);
    }

    public override int GetHashCode()
    {
        return FileId.GetHashCode() * 31 + VolumeId.GetHashCode();
    }
}
