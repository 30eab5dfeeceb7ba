using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Class providing helper methods to get arhiveFragment info
/// </summary>
public abstract class ArchiveFragmentSource : IArchiveProvider
{
    /// <summary>
    /// Connection parameters 
    /// </summary>
    protected readonly ConnectionParameters ConParams;

    /// <summary>
    /// Class constructor
    /// </summary>
    /// <param name="conParams">Connection parameters</param>
    protected ArchiveFragmentSource(ConnectionParameters conParams)
    {
        // Stored for subclasses that query the archive.
        ConParams = conParams;
    }

    /// <summary>
    /// Gets archive fragments by time period
    /// </summary>
    /// <param name="startTimeUtc">period start date</param>
    /// <param name="endTimeUtc">period end date</param>
    /// <returns>Returns list of arhive fragments in period</returns>
    public abstract List<ArchiveFragment> GetArchiveFragments(System.DateTime startTimeUtc, System.DateTime endTimeUtc);
}
