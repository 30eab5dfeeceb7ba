/// <summary>
/// Holds a folder's file time keys and folder date ranges, and computes their serialized size and
/// an order-sensitive, element-by-element comparison with another snapshot.
/// </summary>
internal class FolderSnapshot
{
    public readonly ChunkTimeKey[] Files;
    public readonly DateRange[] Folders;

    public FolderSnapshot(ChunkTimeKey[] files, DateRange[] folders)
    {
        Files = files;
        Folders = folders;
    }

    public int Size
    {
        get
        {
            // Each array takes a 4-byte count plus its length times the size of its first element,
            // so every element is taken to have that size, and an empty array adds only the count.
            // For example, 3 files of 12 bytes add 4 + 36.
            int size = 0;
            size += SerializationHelper.GetHeaderSize();
            size += 4;
            if (Files.Length != 0)
            {
                size += Files.Length * Files[0].SizeInBytes;
            }
            size += 4;
            if (Folders.Length != 0)
            {
                size += Folders.Length * Folders[0].SerializedSize;
            }
            return size;
        }
    }

    public bool MatchesOther(object obj)
    {
        if (!(obj is FolderSnapshot))
        {
            return false;
        }
        var other = (FolderSnapshot)obj;
        // Arrays of different lengths never match; equal lengths are then compared position by
        // position, so the same items in another order do not match.
        if (other.Files.Length != Files.Length || other.Folders.Length != Folders.Length)
        {
            return false;
        }
        for (int i = 0; i < other.Files.Length; i++)
        {
            if (!other.Files[i].Equals(Files[i]))
            {
                return false;
            }
        }
        for (int i = 0; i < other.Folders.Length; i++)
        {
            if (!other.Folders[i].ValueEquals(Folders[i]))
            {
                return false;
            }
        }
        return true;
    }
}
