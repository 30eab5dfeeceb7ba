/// <summary>
/// Where a record stands in an archive file (the base of <see cref="StoredRecord2"/>, NClarifiedWatcher.cs): the file
/// position it was read from or written at (<c>fileSize</c>, which <see cref="StoredRecord2.ReadFrom"/> overwrites with the
/// stored value) and the length of its header, after which its data follows.
/// </summary>
internal class FileRecordHeader
{
    public long fileSize;

    public FileRecordHeader(long fileSize)
    {
        this.fileSize = fileSize;
    }

    /// <summary>The record's position in the file.</summary>
    public long Offset
    {
        get { return fileSize; }
    }

    /// <summary>The header's length as <see cref="StoredRecord2.WriteTo"/> writes it.</summary>
    public int HeaderSize
    {
        get { return StoredRecord2.SerializedSize; }
    }
}
