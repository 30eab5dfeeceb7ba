using System;

/// <summary>
/// One record file of a camera's storage list: its time span, the path it is downloaded from and its size
/// (ArchiveFileListReader makes them; 085's ArchiveRecord struct holds the name ArchiveRecord). It is 003's
/// RemoteFileInfo (start, end, file name, expected size), which the SD-card download base FileDownloadPipeline
/// lists and downloads (BewardArchiveSearch); the Get methods are the names its callers read it by.
/// </summary>
internal class ArchiveFileRecord : RemoteFileInfo
{
    public ArchiveFileRecord(DateTime startTime, DateTime endTime, string path, int size)
        : base(startTime, endTime, path, size)
    {
    }

    public DateTime GetStartTime()
    {
        return StartTime;
    }

    public DateTime GetEndTime()
    {
        return EndTime;
    }

    /// <summary>The record's name, which the device plays it back by (ArchivePlaybackStream5).</summary>
    public string GetFileName()
    {
        return FileName;
    }
}
