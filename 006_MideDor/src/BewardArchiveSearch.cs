using System;
using System.Collections.Generic;
// Joined to 003's built SD-card download base (as VideoProfileProvider.cs): records provider = FileDownloadPipeline,
// a record = RemoteFileInfo (ArchiveFileRecord is one), a record's reader = the file's HTTP response (HttpFragmentSource).
using ArchiveRecordsProviderBase = FileDownloadPipeline;
using ArchiveRecordReaderBase = System.Net.WebResponse;
using ArchiveFragmentSource2 = HttpFragmentSource;

class BewardArchiveSearch : ArchiveRecordsProviderBase
{
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParameters;

    public BewardArchiveSearch(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam)
    {
        _conParameters = conParam;
    }

    /// <summary>
    /// Archive search works in 60-second chunks.
    /// </summary>
    protected override int GetChunkCount()
    {
        return 60;
    }

    protected override ArchiveRecordReaderBase OpenDownload(RemoteFileInfo recordFileToFind)
    {
        return new ArchiveFragmentSource2(_conParameters, recordFileToFind.FileName);
    }

    /// <summary>
    /// Searches from the given start time up to now, so recordings still in progress are included.
    /// </summary>
    protected override List<RemoteFileInfo> GetFilesSince(DateTime startTimeForRecordFilesSearch)
    {
        var archiveSearchHelper = new ArchiveFileListReader(_conParameters);
        return archiveSearchHelper.ReadArchiveRecords(startTimeForRecordFilesSearch, DateTime.Now).ConvertAll<RemoteFileInfo>(r => r);
    }
}
