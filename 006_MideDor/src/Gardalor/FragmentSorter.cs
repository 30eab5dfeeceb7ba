using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;

/// <summary>
/// Puts a camera's archive fragments in time order (used by 006 AxisArchiveProvider and ArchiveQuery; they
/// sort the list they hand on, whatever order the camera answered in).
/// </summary>
public static class FragmentSorter
{
    /// <summary>Sorts the list in place by the fragments' start times, earliest first.</summary>
    public static void Sort(List<ArchiveFragment> fragments)
    {
        fragments.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
    }
}
