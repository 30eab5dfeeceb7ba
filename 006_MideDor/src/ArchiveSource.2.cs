/*
 * Supplies archive playback with per-camera pieces: fragments with a fixed duration of 60 seconds,
 * a downloader built from each entry's download link, and a fresh listing that runs from the given
 * time up to now.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveSource : ArchiveSourceBase
{
  private readonly ConnectionParameters _conParameters;

  public ArchiveSource(ConnectionParameters conParam)
  {
    _conParameters = conParam;
  }

  protected override int GetFragmentDurationSeconds()
  {
    return 60;
  }

  protected override FragmentDownloaderBase CreateFragmentDownloader(ArchiveEntry entry)
  {
    return new ArchiveFragmentDownloader(_conParameters,
      entry.GetDownloadLink());
  }

  protected override List<ArchiveEntry> ListFragments(System.DateTime from)
  {
    ArchiveListing
      listing =
      new ArchiveListing(_conParameters);
    return listing.ListArchives(from,
      System.DateTime.Now);
  }
}
