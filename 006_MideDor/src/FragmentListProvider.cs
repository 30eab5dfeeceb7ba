/*
 * Supplies the base archive provider with fragment lists and readers. Lists come from the shared
 * SD card reader, covering the given time up to now, and each record is read over HTTP by its file
 * path.
 */
using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

internal class FragmentListProvider : ArchiveRecordsProviderBase
{
  private readonly ConnectionParameters _connectionParameters;
  private readonly SdCardArchiveReader _archiveReader;

  public FragmentListProvider(ConnectionParameters connectionParameters, SdCardArchiveReader fragmentsReceiver)
  {
    this._connectionParameters = connectionParameters;
    this._archiveReader = fragmentsReceiver;
  }

  protected override int GetBatchSize()
  {
    return 100;
  }

  protected override ArchiveRecordReaderBase CreateReader(ArchiveRecord b)
  {
    string filePath = b.GetFilePath();
    return new HttpFragmentSource(this._connectionParameters, filePath);
  }

  protected override List<ArchiveRecord> ListFragments(DateTime b)
  {
    // Lists at most 20 records per call, even though the batch size reported to the base class is
    // 100.
    List<ArchiveRecord> fragments = this._archiveReader.ListFragments(b, DateTime.UtcNow, 20);
    return fragments;
  }
}
