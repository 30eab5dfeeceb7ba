/// <summary>
/// Pairs a file handle with the disk it was opened on.
/// </summary>
internal class FileHandleRecord
{
    public readonly DiskDescriptor Disk;
    public readonly nint Handle;

    public FileHandleRecord(DiskDescriptor disk, nint handle)
    {
        this.Disk = disk;
        this.Handle = handle;
    }
}
