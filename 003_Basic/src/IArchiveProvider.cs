/*
 * Returns the archive fragments that fall within a UTC time range.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;

public interface IArchiveProvider
{
    List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc);
}
