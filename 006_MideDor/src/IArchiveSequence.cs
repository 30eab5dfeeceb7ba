/*
 * Contract that returns a list of archive fragments for a given start and end time.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;

public interface IArchiveSequence {        
    List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime);
}
