/*
 * Answers fragment queries for a time window by reading the device file list through
 * ArchiveFileListReader. It copies only each record's start and end times into ArchiveFragment
 * objects. Paths and sizes are discarded, and the reader's start-time order is kept.
 */
using System;
using System.Collections.Generic;

internal class BewardArchiveProvider : ArchiveFragmentProvider
{
    private readonly ArchiveFileListReader fileListReader;

    public BewardArchiveProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base (conParams)
    {
        fileListReader = new ArchiveFileListReader(conParams);
    }

    public override List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        // The reader has already dropped records that do not overlap the window.
        var recordFiles = fileListReader.ReadArchiveRecords(startTime, endTime);
        var archiveFragments = new List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment>();
        foreach (var recordFile in recordFiles)
        {
            archiveFragments.Add(new Gardalor.IpDevices.Storage.Archive.ArchiveFragment(recordFile.StartTime, recordFile.EndTime));
        }

        return archiveFragments;
    }
}
