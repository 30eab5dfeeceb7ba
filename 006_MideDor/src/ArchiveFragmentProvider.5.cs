/*
 * Turns the camera's archive listing into plain time fragments: each entry overlapping the
 * requested range becomes an ArchiveFragment holding only its start and end time, kept in the
 * start-time order the listing returns.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFragmentProvider : ArchiveFragmentProviderBase
{
  private readonly ArchiveListing archiveListing;

  public ArchiveFragmentProvider(ConnectionParameters conParams)
    : base(conParams)
  {
    archiveListing = new ArchiveListing(conParams);
  }

  public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
  {
    List<ArchiveEntry> entries = archiveListing.ListArchives(from, to);
    List<ArchiveFragment> fragments = new List<ArchiveFragment>();
    foreach (ArchiveEntry entry in entries)
    {
      fragments.Add(new ArchiveFragment(entry.GetStartTime(), entry.GetEndTime()));
    }
    return fragments;
  }
}
