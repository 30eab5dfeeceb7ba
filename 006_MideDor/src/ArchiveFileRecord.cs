using System;

/// <summary>
/// One record file of a camera's storage list: its time span, the path it is downloaded from and its size
/// (ArchiveFileListReader makes them; 085's ArchiveRecord struct holds the name ArchiveRecord).
/// </summary>
internal class ArchiveFileRecord
{
    private readonly DateTime startTime;
    private readonly DateTime endTime;
    private readonly string path;
    private readonly int size;

    public ArchiveFileRecord(DateTime startTime, DateTime endTime, string path, int size)
    {
        this.startTime = startTime;
        this.endTime = endTime;
        this.path = path;
        this.size = size;
    }

    public DateTime GetStartTime()
    {
        return startTime;
    }

    public DateTime GetEndTime()
    {
        return endTime;
    }

    /// <summary>The record's name, which the device plays it back by (ArchivePlaybackStream5).</summary>
    public string GetFileName()
    {
        return path;
    }
}
