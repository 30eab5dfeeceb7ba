using System;
using System.Collections.Generic;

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
    protected override int ChunkSeconds()
    {
        return 60;
    }

    protected override ArchiveRecordReaderBase CreateFragmentSource(ArchiveRecord recordFileToFind)
    {
        return new ArchiveFragmentSource2(_conParameters, recordFileToFind.GetPath());
    }

    /// <summary>
    /// Searches from the given start time up to now, so recordings still in progress are included.
    /// </summary>
    protected override List<ArchiveRecord> ReadRecords(DateTime startTimeForRecordFilesSearch)
    {
        var archiveSearchHelper = new ArchiveFileListReader(_conParameters);
        return archiveSearchHelper.ReadArchiveRecords(startTimeForRecordFilesSearch, DateTime.Now);
    }
}
