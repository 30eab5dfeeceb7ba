/*
 * Declares a lookup of archive fragments for a start and end time.
 */
using System;
using System.Collections.Generic;

using Gardalor.IpDevices.Storage.Archive;

public interface IArchiveFragmentProvider
{
    List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime);
}
