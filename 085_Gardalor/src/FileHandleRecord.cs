/// <summary>
/// Read-only pairing of an ArchiveRecord with a native handle, which DiskHandleTracker groups by
/// disk.
/// </summary>
internal class FileHandleRecord
{
    public readonly ArchiveRecord Disk;
    public readonly nint Handle;

    public FileHandleRecord(ArchiveRecord disk, nint handle)
    {
        this.Disk = disk;
        this.Handle = handle;
    }
}
