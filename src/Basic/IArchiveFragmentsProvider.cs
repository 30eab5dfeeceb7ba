/*
 * Supplies a list of ArchiveFragment for a time range given in UTC.
 */
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;

namespace Basic
{
    public interface IArchiveFragmentsProvider
    {
        List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc);
    }
}
