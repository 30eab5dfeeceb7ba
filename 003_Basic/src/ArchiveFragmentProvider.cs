/*
 * Base for archive fragment listers: it keeps the connection parameters for subclasses and leaves
 * the query for fragments between two UTC times to them.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public abstract class ArchiveFragmentProvider : IArchiveProvider
{
    protected readonly ConnectionParameters ConParams;

    protected ArchiveFragmentProvider(ConnectionParameters conParams)
    {
        ConParams = conParams;
    }

    public abstract List<ArchiveFragment> GetArchiveFragments(System.DateTime startTimeUtc, System.DateTime endTimeUtc);
}
