/*
 * Gets archive fragments for the time range from startTime to endTime.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;

public interface IArchiveReader
{
    List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime);
}
